// The files come from two versions that keep the shared helpers under different namespaces: one
// imports SelleVan.Common for the types that stand in SelleVan.Utilities (NVTrace, RefTime, AppData,
// VMD*, the event core, the host hook of SelleVan.Utilities.ExternalFunction), the other the
// reverse. Importing all of them everywhere joins the two without a second copy of any type.
global using SelleVan.Common;
global using SelleVan.Utilities;
global using SelleVan.Utilities.ExternalFunction;
// The licence front that callers name LicenseHelper.
global using LicenseHelper = SelleVan.Utilities.EllemexLicenseProxy;
