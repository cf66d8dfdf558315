/*
 * Starts the SDK in two steps. It first gives the label, rendering, common, services and add-in
 * assembly names to the shared service locator, creates a renderer and sets the SDK-running flag.
 * It then resolves the custom-consumable service through that same locator, so the order of the
 * two calls matters.
 */
using System;
using System.Diagnostics;
using DYMO.CloudflareAddin;
using DYMO.CrossPlatform.Common.Helpers;
using DYMO.CrossPlatform.Common.ServiceLocator;
using DYMO.LabelAPI;
using DYMO.LabelAPI.Interfaces;

namespace BrareRel
{
    public static class App
    {
        public static void Init ()
        {            
            InitializePlatfSpec();
            LoadCustomConsumableFromPreviousDownloaded();            
        }
        
        private static void InitializePlatfSpec ()
        {
            ServiceLocator.Instance.AddAssemblyToLocator("DYMO.LabelAPI.Skia");
            ServiceLocator.Instance.AddAssemblyToLocator("DYMO.LabelAPI");            
            // The first two names are added on every call; the other three are added only when the
            // locator reports them as not yet loaded.
            if (!ServiceLocator.Instance.IsAssemblyLoaded("DYMO.CrossPlatform.Common"))
            {
                ServiceLocator.Instance.AddAssemblyToLocator("DYMO.CrossPlatform.Common");
            }
            if (!ServiceLocator.Instance.IsAssemblyLoaded("DYMO.CrossPlatform.Services"))
            {
                ServiceLocator.Instance.AddAssemblyToLocator("DYMO.CrossPlatform.Services");
            }
            if (!ServiceLocator.Instance.IsAssemblyLoaded("DYMO.CloudflareAddin"))
            {
                ServiceLocator.Instance.AddAssemblyToLocator("DYMO.CloudflareAddin"); 
            }     

            LabelFactory.CreateRenderer(new Resolution());
            BRARERELHelper.IsSDKRunning = true;
        }

        /// <summary>
        /// Because this is async void, Init returns at the first await without waiting. Any
        /// exception, including one from resolving the service, is caught here and traced at
        /// information level, so it never reaches Init's caller.
        /// </summary>
        private static async void LoadCustomConsumableFromPreviousDownloaded ()
        {
            try
            {
                var service = ServiceLocator.Instance.CreateServiceFromInterface<ICustomConsumableService>().Value;
                await service.FireCustomConsumablesFromLocalDownloadProcess();
            }
            catch (Exception ex)
            {
                Trace.TraceInformation(ex.ToString());
            }
        }
    }
}
