/*
 * Checks how licence limitations, as the host's external function manager reports them, gate
 * content packages, the listing of my video effects and the essential rules for effects. Tests set
 * Router.ExternalFunctionManager to a host manager built either with no licence manager, which the
 * asserts expect to grant nothing, or with PaidLicenseManager, which grants every limitation.
 * Dispose puts back the manager that was in place when the test class was built.
 */
using System;
using System.IO;
using System.Linq;
using Ellemex.License;
using SelleVan.Assets.Interface;
using SelleVan.AssetsManager;
using SelleVan.Editing.Serialization;
using SelleVan.Stubs.Host;
using SelleVan.Utilities;
using SelleVan.Utilities.ExternalFunction;
using Xunit;

namespace SelleVan.Editing.Tests
{
    /// <summary>The host's licence manager is process-wide: these tests run alone.</summary>
    [CollectionDefinition("Licence", DisableParallelization = true)]
    public class LicenceCollection
    {
    }

    [Collection("Licence")]
    public class LicenceTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so this captures the router's
        /// manager anew each time. Dispose then undoes whatever the test set.
        /// </summary>
        private readonly IExternalFunctionManager _previousHost = Router.ExternalFunctionManager;

        public void Dispose()
        {
            Router.ExternalFunctionManager = _previousHost;
        }

        /// <summary>A purchase stand-in, for the tests alone: the limitations it is asked for are paid.</summary>
        private sealed class PaidLicenseManager : RefusingLicenseManager, ILicenseManager
        {
            /// <summary>
            /// These methods hide the base's with new. Because the class lists ILicenseManager
            /// again, calls through that interface reach these versions and return 1 for any
            /// limitation.
            /// </summary>
            public new int GetLimitation(LicenseLimitationId limitationId)
            {
                return 1;
            }

            public new int GetLimitation(LicenseLimitationId limitationId, bool addToAdvertise)
            {
                return 1;
            }
        }

        [Fact]
        public void ContentPackagesNotBoughtAreReportedMissingWithTheShopLinkOfTheFirst()
        {
            // A single shared checker; with no content bought, all three checks report content
            // missing.
            ContentLicenseChecker checker = ContentLicenseChecker.Instance;

            Assert.True(checker.IsSampleOrEffectMissing());
            // The id to report is the shop link of the first missing package.
            Assert.Equal((int)WebLinkId.MenuColorOverlay, checker.MissingSampleOrEffectId);
            Assert.True(checker.IsPiPMissing());
            Assert.True(checker.IsMovieThemeMissing());
        }

        [Fact]
        public void MyVideoEffectsAreNotListedUntilTheHostGrantsThem()
        {
            Guid effect = Guid.NewGuid();
            string path = CustomEffectHelper.GetEffectPath(AssetType.VideoEffect, effect, "Warm 1");
            try
            {
                CustomEffectHelper.SaveProperties(path, new CustomProperty { EffectProperty = new Serialization.EffectProperty() });

                // With the default host manager, MyEffects is 0, and the listing of video effects
                // is null rather than empty.
                Router.ExternalFunctionManager = new HostExternalFunctionManager();
                Assert.Equal(0, EllemexLicenseProxy.GetLimitationValue(LicenseLimitationId.MyEffects, false, false));
                Assert.Null(CustomEffectHelper.GetCustomEffects(CategoryType.VideoEffect));

                // Once the paid manager is in place, the same preset, saved before, is listed
                // under its effect.
                Router.ExternalFunctionManager = new HostExternalFunctionManager(new PaidLicenseManager());
                var listed = CustomEffectHelper.GetCustomEffects(CategoryType.VideoEffect);
                Assert.Equal(new[] { "Warm 1" }, listed.Single(pair => pair.Key.ID == effect).Value);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(path), true);
            }
        }

        [Fact]
        public void EssentialRulesRefuseAnEffectOutsideTheLicenceAndNameItsLimitation()
        {
            // Starts outside the express edition, so only the licence decides the first asserts.
            EffectGuids.SetExpressEssentialVersion(false);
            Router.ExternalFunctionManager = new HostExternalFunctionManager();

            var limitation = LicenseLimitationId.UnKnown;
            bool visible = false;
            // Reverb as an audio effect is refused, named with the AdvancedAudioFilter limitation
            // and reported as visible.
            Assert.False(EffectGuids.IsEssentialLicenseAllowed(EffectGuids.ReverbEffect, MediaTypes.AudioEffect, ref limitation, ref visible));
            Assert.Equal(LicenseLimitationId.AdvancedAudioFilter, limitation);
            Assert.True(visible);

            // A kind of asset the rules don't cover has no limitation of its own: LL_Zero, which the
            // effect loader takes as "drop the effect".
            Assert.False(EffectGuids.IsEssentialLicenseAllowed(EffectGuids.ReverbEffect, MediaTypes.Music, ref limitation));
            Assert.Equal(LicenseLimitationId.LL_Zero, limitation);

            // In the express edition even a paid advanced filter stays out.
            Router.ExternalFunctionManager = new HostExternalFunctionManager(new PaidLicenseManager());
            // With every limitation paid, the same effect is allowed, so the refusal above came
            // from the licence alone.
            Assert.True(EffectGuids.IsEssentialLicenseAllowed(EffectGuids.ReverbEffect, MediaTypes.AudioEffect, ref limitation, ref visible));
            EffectGuids.SetExpressEssentialVersion(true);
            try
            {
                Assert.False(EffectGuids.IsEssentialLicenseAllowed(EffectGuids.ReverbEffect, MediaTypes.AudioEffect, ref limitation, ref visible));
                Assert.Equal(LicenseLimitationId.ExpressLicenseDisallowedEffect, limitation);
            }
            finally
            {
                // The flag is set on the EffectGuids type itself and would outlast this test if
                // left on.
                EffectGuids.SetExpressEssentialVersion(false);
            }
        }
    }
}
