// Stand-in for the label printing API's custom label stock service: nothing is downloaded. The
// stocks downloaded before are read from the folder BRAREREL_CONSUMABLES names, one file of stocks
// in the format of the built-in data file each, and added to the stock catalogue.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DYMO.LabelAPI;

namespace DYMO.CloudflareAddin
{
    public interface ICustomConsumableService
    {
        Task FireCustomConsumablesFromLocalDownloadProcess();
    }

    public class CustomConsumableService : ICustomConsumableService
    {
        /// <summary>
        /// No folder: nothing to load. A malformed file throws.
        /// </summary>
        public Task FireCustomConsumablesFromLocalDownloadProcess()
        {
            string folder = Environment.GetEnvironmentVariable("BRAREREL_CONSUMABLES");
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "*.xml").OrderBy(f => f))
                {
                    LabelInfoFactory.LoadLabelInfos(file);
                }
            }

            return Task.CompletedTask;
        }
    }
}
