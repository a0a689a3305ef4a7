using System;
using SelleVan.Common;
using SelleVan.Editing;
using SelleVan.Stubs.Host;
using SelleVan.Utilities.ExternalFunction;

namespace SelleVan.Example
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            Router.ExternalFunctionManager = new HostExternalFunctionManager();
            EditingManager manager = EditingSolution.Manager;
            Console.WriteLine(EditingSolution.Configuration != null);
            manager.InitializeEditingEngine();
            manager.InitEffect();
            var info = new TitleLoadInfo { TitleId = -1, Options = new TitleOptions { MovieName = "Example" }, ViewMode = SelleVan.MovieOption.Interface.TitleViewMode.Timeline };
            manager.Loader.PreSetting(null, null);
            try { manager.Loader.PreLoad(info); } catch (Exception e) { Console.WriteLine(e); }
            Console.WriteLine(manager.CurrentTitle?.AdvMovie?.Movie);
            Console.WriteLine(manager.CurrentTitle?.AdvMovie?.Library);
            Console.WriteLine(manager.CurrentTitle?.EasyMovie?.Library);
            return 0;
        }
    }
}
