using System.Globalization;
using System.Resources;
using RALBETO.Client.ObviVan.BusinessLogic.Core;
using RALBETO.Client.ObviVan.Resources.Service;
using Xunit;

namespace RALBETO.Tests.Client
{
    /// <summary>
    /// The strings the screens read by key (Loader, SaveComplete, DialogFactory) from the
    /// GlobalRsrc resources embedded in ObviVan.exe.
    /// </summary>
    public class ResourceManagerServiceTests
    {
        [Fact]
        public void LocaleSetBeforeRegistrationAndStringsReadByKey()
        {
            var previous = CultureInfo.CurrentUICulture;
            try
            {
                // App.OnStartup may change the locale before any screen registers a manager.
                ResourceManagerService.ChangeLocale(CultureInfo.GetCultureInfo("en-US"));
                ResourceManagerService.RegisterManager("GlobalRsrc",
                    new ResourceManager("RALBETO.Client.ObviVan.Resources.GlobalRsrc", typeof(SwitchServer).Assembly), false);

                Assert.Equal("Creating the test...", ResourceManagerService.GetResourceString("GlobalRsrc", "txtCreatingTest"));
                Assert.False(string.IsNullOrEmpty(ResourceManagerService.GetResourceString("GlobalRsrc", "txtErrorPIA")));
                Assert.Null(ResourceManagerService.GetResourceString("NotRegistered", "txtCreatingTest"));
            }
            finally
            {
                ResourceManagerService.ChangeLocale(previous);
            }
        }
    }
}
