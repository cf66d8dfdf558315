/*
 * Wraps the label SDK's printer factory in a single shared instance that lists printers, prints
 * labels and reports roll status. GetPrinters refreshes the factory, then builds Printer models
 * whose connection and network flags come from a status helper: by printer name on Windows, and
 * elsewhere through an SdkPrinter found by the discovery agents. Both PrintLabel overloads find
 * the printer by name, activate it, build PrintParameters with analytics, adjust text colour and
 * barcode resolution on each label, expand copies when update-after-print objects exist, and then
 * print through PrintAndPostPrint. PrintLabel and the roll-status methods search the factory's
 * current list without refreshing it, so a printer is only found if it is already in that list.
 * SetAppSDKName and SetDataAnalytics change fields that GetAnalytics reads on later prints.
 */
using BrareRel.Enums;
using BrareRel.Interfaces;
using BrareRel.Model;
using DYMO.CrossPlatform.Common.Helpers;
using DYMO.CrossPlatform.Common.Interfaces;
using DYMO.LabelAPI;
using DYMO.LabelAPI.Interfaces;
using DYMO.LabelAPI.Public.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IPrinter = DYMO.LabelAPI.Interfaces.IPrinter;
using ILabelObject = DYMO.LabelAPI.Interfaces.ILabelObject;

namespace BrareRel.Implementations
{
    public class DymoPrinter : IDymoPrinter
    {
        #region Public Properties

        /// <summary>
        /// Creates the instance on the first get and returns the same one afterwards; the
        /// constructor is private, so this getter is the only way to obtain a DymoPrinter.
        /// </summary>
        public static IDymoPrinter Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DymoPrinter();
                }

                return _instance;
            }
        }

        #endregion
        #region Private Declarations
        private static IDymoPrinter _instance;
        /// <summary>
        /// Expression-bodied, so every access reads PrinterFactory.Instance again instead of
        /// keeping its own reference.
        /// </summary>
        private PrinterFactory _printFactInstance => PrinterFactory.Instance;
        private ISdkPrinterStatusHelper _sdkPrinterStatusHelper;
        private IEnumerable<Lazy<IDeviceDiscoveryAgent>> _deviceDiscoveryAgents;
        /// <summary>
        /// Static, and replaced with the newly built list each time GetPrinters finishes without
        /// throwing.
        /// </summary>
        private static List<Printer> _printersModelList = new List<Printer>();
        #endregion

        #region Private Properties
        /// <summary>
        /// Passed to analytics as SendData. The constructor sets it to true, and it stays true
        /// until SetDataAnalytics changes it.
        /// </summary>
        private bool CanSendData { get; set; }
        private string UserID { get; set; }
        /// <summary>
        /// Resolved from the service locator on first use and then cached in the backing field.
        /// </summary>
        private ISdkPrinterStatusHelper SdkPrinterStatusHelper => _sdkPrinterStatusHelper ?? (_sdkPrinterStatusHelper = DYMO.CrossPlatform.Common.ServiceLocator.ServiceLocator.Instance.CreateTypeFromInterface<ISdkPrinterStatusHelper>());
        /// <summary>
        /// The collection is resolved once and cached, but each Lazy creates its agent only when
        /// GetSdkPrinterForMac reads its Value.
        /// </summary>
        private IEnumerable<Lazy<IDeviceDiscoveryAgent>> DeviceDiscoveryAgents => _deviceDiscoveryAgents ?? (_deviceDiscoveryAgents = DYMO.CrossPlatform.Common.ServiceLocator.ServiceLocator.Instance.CreateMany<IDeviceDiscoveryAgent>());
        #endregion

        #region Win/Mac Specific

        /// <summary>
        /// For Win generate app name and get instance for PrinterFactory
        /// </summary>
        private string AppSDKName = "DYMO.Windows.SDK";
        /// <summary>
        /// Together with AppSDKName, this holds the Windows SDK pairing until SetAppSDKName
        /// switches both fields.
        /// </summary>
        private EEventCategory PrintCategory = EEventCategory.ApiSDK;

        #endregion
        private DymoPrinter()
        {
            // Off Windows, the services assembly is registered with the locator from which
            // SdkPrinterStatusHelper and DeviceDiscoveryAgents are resolved later.
            if (!Environment.OSVersion.VersionString.Contains("Windows"))
            {
                // We don't need to provide the whole filepath to this method, as it's expecting the raw assembly names
                DYMO.CrossPlatform.Common.ServiceLocator.ServiceLocator.Instance.AddAssemblyToLocator("DYMO.CrossPlatform.Services");
            }
            // by default, CanSendData is true.
            this.CanSendData = true;
        }

        /// <summary>
        /// Runs synchronously and returns an already completed task.
        /// </summary>
        public Task<IEnumerable<BrareRel.Interfaces.IPrinter>> GetPrinters()
        {
            var printerList = new List<Printer>();
            try
            {
                // This instance will fetch local printers
                RefreshPrinters();

                if (_printFactInstance?.Printers != null)
                {
                    foreach (IPrinter printer in _printFactInstance.Printers)
                    {
                        // Keeps only the first factory printer with a given name, so later
                        // duplicates are skipped. The check is a linear search of the list built
                        // so far.
                        if (printerList.FirstOrDefault(f => f.Name == printer.Name) == null)
                        {
                            var isConnected = false;
                            var isLocal = false;
                            // On Windows the status helper takes the printer name. Elsewhere it
                            // needs an SdkPrinter object, and when none matches, IsConnected and
                            // IsLocal both stay false.
                            if (Environment.OSVersion.VersionString.Contains("Windows"))
                            {
                                isConnected = SdkPrinterStatusHelper.CheckPrinterIsConnected(printer.Name);
                                isLocal = !SdkPrinterStatusHelper.CheckPrinterIsNetwork(printer.Name);
                            }
                            else
                            {
                                SdkPrinter sdkPrinter = GetSdkPrinterForMac(printer.Name);
                                if (sdkPrinter != null)
                                {
                                    isConnected = SdkPrinterStatusHelper.CheckPrinterIsConnected(sdkPrinter);
                                    isLocal = !SdkPrinterStatusHelper.CheckPrinterIsNetwork(sdkPrinter);
                                }
                            }

                            // PrinterType is "TapePrinter" when the family is TapIn or the driver
                            // name contains "DUO Tape" (for example a driver named "LabelWriter
                            // 450 DUO Tape"); otherwise it is "LabelWriterPrinter". IsTwinTurbo is
                            // true when the printer's communication object supports roll
                            // selection.
                            printerList.Add(new Printer

                            {
                                Name = printer.Name,
                                DriverName = printer.DriverName,
                                IsTwinTurbo = printer.PrinterCommunication is IRollSelection,
                                IsLocal = isLocal,
                                IsAutoCutSupported = printer.IsAutoCutterSupported(),
                                IsConnected = isConnected,
                                PrinterType = printer.PrinterFamily == EPrinterFamily.TapIn || printer.DriverName.Contains("DUO Tape") ? "TapePrinter" : "LabelWriterPrinter"
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown wrapped with the original as inner exception,
                // so _printersModelList keeps its previous contents.
                SaveLog("Error getting printers: " + ex.ToString());
                throw new Exception("Error getting printers", ex);
            }

            _printersModelList = printerList;
            return Task.FromResult((IEnumerable<BrareRel.Interfaces.IPrinter>)printerList);
        }


        /// <summary>
        /// Each agent that is an ISdkDeviceDiscoveryAgent overwrites the result. The last such
        /// agent's match, or null, is returned even if an earlier agent found the printer.
        /// </summary>
        private SdkPrinter GetSdkPrinterForMac(string printerName)
        {
            SdkPrinter sdkPrinter = null;

            foreach (var deviceAgent in DeviceDiscoveryAgents)
            {
                if (deviceAgent.Value != null)
                {
                    var agent = deviceAgent.Value as ISdkDeviceDiscoveryAgent;

                    if (agent != null)
                    {
                        sdkPrinter = agent.SdkPrinters.FirstOrDefault(sp => sp.PrinterName == printerName);
                    }
                }
            }

            return sdkPrinter;
        }


        /// <summary>
        /// Appends to LogFile.txt in the process's current directory. Any failure while writing is
        /// swallowed, so logging cannot replace the exception being reported.
        /// </summary>
        private void SaveLog(string msg)
        {
            try
            {
                File.AppendAllText("LogFile.txt", $"{msg}{Environment.NewLine}");
            }
            catch
            {

            }
        }


        /// <summary>
        /// Returns false without printing when the label is not a DymoLabel or when no factory
        /// printer has that name. Exceptions from activation or printing reach the caller.
        /// </summary>
        public async Task<bool> PrintLabel(IDymoLabel label, string printerName, int copies = 1, bool collate = false, bool mirror = false, int rollSelected = 0, bool chainMarks = false, bool barcodeGraphsQuality = false)
        {
            bool isPrinted = false;
            if (label is DymoLabel labelObj)
            {
                // select the roll banner
                ERollSelection currentRoll = rollSelected == 0 ? ERollSelection.AutoSelect : rollSelected == 1 ? ERollSelection.Top : ERollSelection.Bottom;
                // set the proper quality for generating barcodes
                EPrintQuality barQuality = barcodeGraphsQuality ? EPrintQuality.High : EPrintQuality.Good;

                IPrinter printer = _printFactInstance.Printers.FirstOrDefault(f => f.Name == printerName);

                if (printer != null)
                {
                    await printer.ActivateCurrentPrinter(true);
                    if (printer.PrinterCommunication is IRollSelection rs)
                    {
                        rs.SetRollSelection(currentRoll);
                    }

                    // A copies value of zero or less becomes 1. For example, copies = -2 prints
                    // once.
                    PrintParameters prms = new PrintParameters
                    {
                        Copies = copies > 0 ? copies : 1,
                        Collate = collate,
                        Mirror = mirror,
                        RollSelection = currentRoll,
                        PrintAnalytics = GetAnalytics(ptr: printer, label: labelObj._instanceLabel),
                        UseChainMarks = chainMarks,
                        PrintQuality = barQuality,
                        PrintDensity = EPrintDensity.VeryBlack,
                        IsDurable = false
                    };

                    // If the paper has a durable material, set print parameters accordingly
                    if (labelObj._instanceLabel.LabelInfo.Material == "Durable")
                    {
                        prms.IsDurable = true;
                        prms.PrintQuality = EPrintQuality.High;
                    }

                    // Both calls change the caller's label in place, so the label keeps its
                    // LabelBlack text and barcode resolution hints after printing.
                    SetContinuousBlackColor(labelObj._instanceLabel);
                    SetBarcodeResolution(labelObj._instanceLabel, printerName);

                    // Update After Print functionality implementation
                    var containUpdateAfterPrint = labelObj._instanceLabel.LayoutManager.LabelObjects.OfType<IUpdateAfterPrint>().Count() > 0;

                    List<ILabel<ILayoutManager>> labelsToPrint = new List<ILabel<ILayoutManager>>();
                    if (containUpdateAfterPrint)
                    {
                        // The expanded list already holds one entry per printed copy, so Copies
                        // drops to 1. Otherwise copies = 3 would print each of three entries three
                        // times.
                        labelsToPrint = HandleUpdateAfterPrint(prms, new List<ILabel<ILayoutManager>> { labelObj._instanceLabel }).ToList();
                        prms.Copies = 1;
                    }
                    else
                    {
                        labelsToPrint.Add(labelObj._instanceLabel);
                    }

                    await PrintAndPostPrint(printer, labelsToPrint, prms);
                    isPrinted = true;
                }
            }
            return isPrinted;
        }


        /// <summary>
        /// Returns false for a null or empty collection or an unknown printer name. Analytics and
        /// the durable-material check use only the first label, while colour, resolution and
        /// update-after-print handling cover every label.
        /// </summary>
        public async Task<bool> PrintLabel(IEnumerable<IDymoLabel> labelsCollection, string printerName, int copies = 1, bool collate = false, bool mirror = false, int rollSelected = 0, bool chainMarks = false, bool barcodeGraphsQuality = false)
        {
            bool isPrinted = false;
            if (labelsCollection != null && labelsCollection.Count() > 0)
            {
                // select the roll banner
                ERollSelection currentRoll = rollSelected == 0 ? ERollSelection.AutoSelect : rollSelected == 1 ? ERollSelection.Top : ERollSelection.Bottom;
                // set the proper quality for generating barcodes
                EPrintQuality barQuality = barcodeGraphsQuality ? EPrintQuality.High : EPrintQuality.Good;

                IPrinter printer = _printFactInstance.Printers.FirstOrDefault(f => f.Name == printerName);

                // This is a deferred Select, so each later enumeration of labels runs the cast
                // again over labelsCollection.
                IEnumerable<DymoLabel> labels = labelsCollection.Select(s => s as DymoLabel);

                if (printer != null)
                {
                    await printer.ActivateCurrentPrinter(true);

                    if (printer.PrinterCommunication is IRollSelection rs)
                    {
                        rs.SetRollSelection(currentRoll);
                    }

                    // NumberOfLabelsPrinted keeps GetAnalytics' default of 1, whatever the number
                    // of labels in the batch.
                    PrintParameters prms = new PrintParameters
                    {
                        Copies = copies > 0 ? copies : 1,
                        Collate = collate,
                        Mirror = mirror,
                        RollSelection = currentRoll,
                        PrintAnalytics = GetAnalytics(ptr: printer, label: labels.FirstOrDefault()._instanceLabel),
                        UseChainMarks = chainMarks,
                        PrintQuality = barQuality,
                        PrintDensity = EPrintDensity.VeryBlack,
                        IsDurable = false
                    };

                    // If the paper has a durable material, set print parameters accordingly
                    if (labels.FirstOrDefault()._instanceLabel.LabelInfo.Material == "Durable")
                    {
                        prms.IsDurable = true;
                        prms.PrintQuality = EPrintQuality.High;
                    }

                    // Update After Print functionality implementation
                    var containUpdateAfterPrint = false;
                    List<ILabel<ILayoutManager>> labelsToPrint = new List<ILabel<ILayoutManager>>();

                    foreach (DymoLabel label in labels)
                    {
                        SetContinuousBlackColor(label._instanceLabel);
                        SetBarcodeResolution(label._instanceLabel, printerName);
                        // A single label with update-after-print objects switches the whole batch
                        // to expansion; every label still gets the adjustments above.
                        containUpdateAfterPrint |= label._instanceLabel.LayoutManager.LabelObjects.OfType<IUpdateAfterPrint>().Count() > 0;
                    }

                    if (containUpdateAfterPrint)
                    {
                        // When expansion is on, every label in the batch is expanded, including
                        // labels that have no update-after-print objects.
                        labelsToPrint.AddRange(HandleUpdateAfterPrint(prms, labels.Select(s => s._instanceLabel)));
                        prms.Copies = 1;
                    }
                    else
                    {
                        labelsToPrint = labels.Select(s => s._instanceLabel).ToList();
                    }

                    await PrintAndPostPrint(printer, labelsToPrint, prms);
                    isPrinted = true;
                }
            }
            return isPrinted;
        }

        /// <summary>
        /// Deactivation runs after Print completes or throws, closing the activation done in PrintLabel.
        /// </summary>
        private async Task PrintAndPostPrint(IPrinter printer, List<ILabel<ILayoutManager>> labelsToPrint, PrintParameters printParams)
        {
            try
            {
                await printer.Print(labelsToPrint, printParams);
            }
            finally
            {
                await printer.DeactivateCurrentPrinter();
            }
        }

        /// <summary>
        /// Acts only on labels with a continuous layout. In every text object, spans whose brush
        /// colour equals Black are given a new LabelBlack brush, and other colours are left
        /// unchanged.
        /// </summary>
        private void SetContinuousBlackColor(ILabel<ILayoutManager> label)
        {
            if (!(label.LayoutManager is IContinuousLayoutManager))
            {
                return;
            }

            foreach (ILabelObject labelObject in label.LayoutManager.LabelObjects)
            {
                ITextObject textObj = labelObject as ITextObject;

                if (textObj != null)
                {
                    foreach (TextSpan textSpan in textObj.FormattedText.AllTextSpans)
                    {
                        if (((DYMOSolidColorBrush)textSpan.FontInformation.FontBrush).Color.Equals(DYMOColor.Black))
                        {
                            textSpan.FontInformation.FontBrush = new DYMOSolidColorBrush(DYMOColor.LabelBlack);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets each barcode's ResolutionHint to the named printer's resolution, looking the
        /// printer up again for each barcode. If the lookup throws, the hint falls back to 180. If
        /// no printer matches, the hint is left unchanged.
        /// </summary>
        private void SetBarcodeResolution(ILabel<ILayoutManager> label, string printer)
        {
            foreach (ILabelObject labelObject in label.LayoutManager.LabelObjects)
            {
                IBaseBarcodeObject barcodeObj = labelObject as IBaseBarcodeObject;
                if (barcodeObj != null)
                {
                    try
                    {
                        IPrinter myPrinter = _printFactInstance.Printers.FirstOrDefault(w => w.Name == printer);
                        if (myPrinter != null)
                        {
                            barcodeObj.ResolutionHint = myPrinter.Resolution;
                        }
                    }
                    catch (Exception)
                    {
                        barcodeObj.ResolutionHint = new Resolution(180);
                    }
                }
            }
        }

        /// <summary>
        /// Affects only prints started after the call, because GetAnalytics reads both values on
        /// each print.
        /// </summary>
        public void SetDataAnalytics(bool sendData, string userID)
        {
            this.CanSendData = sendData;
            this.UserID = userID;
        }

        /// <summary>
        /// With Copies of 1 or less, the input is returned unchanged. Collated output repeats the
        /// whole sequence and clones every entry: labels A and B with 3 copies give
        /// A',B',A',B',A',B'. Uncollated output keeps each original followed by copies-1 clones:
        /// A,A',A',B,B',B'. Each label must be castable to IDYMOCloneable.
        /// </summary>
        private IEnumerable<ILabel<ILayoutManager>> HandleUpdateAfterPrint(PrintParameters prms, IEnumerable<ILabel<ILayoutManager>> labels)
        {
            int numCopies = prms.Copies;
            if (numCopies > 1)
            {
                List<ILabel<ILayoutManager>> labelsWithCopies = new List<ILabel<ILayoutManager>>();
                if (prms.Collate)
                {
                    for (int i = 0; i < numCopies; i++)
                    {
                        foreach (ILabel<ILayoutManager> label in labels)
                        {
                            ILabel<ILayoutManager> currLabel = ((IDYMOCloneable)label).Clone() as ILabel<ILayoutManager>;
                            labelsWithCopies.Add(currLabel);
                        }
                    }
                }
                else
                {
                    foreach (ILabel<ILayoutManager> label in labels)
                    {
                        labelsWithCopies.Add(label);
                        for (int i = 1; i < numCopies; i++)
                        {
                            ILabel<ILayoutManager> currLabel = ((IDYMOCloneable)label).Clone() as ILabel<ILayoutManager>;
                            labelsWithCopies.Add(currLabel);
                        }
                    }
                }

                return labelsWithCopies;
            }

            return labels;
        }

        /// <summary>
        /// An empty UserID gets a new GUID on every call, so separate prints carry different ids.
        /// PrintAction is always PrintDialog.
        /// </summary>
        private DYMO.CrossPlatform.Common.Helpers.DYMOPrintAnalytics GetAnalytics(IPrinter ptr, ILabel<ILayoutManager> label, int numLabels = 1)
        {
            DYMO.CrossPlatform.Common.Helpers.DYMOPrintAnalytics analytics = new DYMO.CrossPlatform.Common.Helpers.DYMOPrintAnalytics
            {
                UniqueUserID = string.IsNullOrEmpty(this.UserID) ? Guid.NewGuid().ToString() : this.UserID,
                SendData = this.CanSendData,
                NumberOfLabelsPrinted = numLabels,
                PaperName = label.PaperInfo.Name,
                PrinterDriverName = ptr.DriverName,
                PrintAction = EPrintAction.PrintDialog,
                EventCategory = PrintCategory
            };

            analytics.SetAppName(this.AppSDKName);
            return analytics;
        }

        /// <summary>
        /// A value outside the three named cases leaves AppSDKName and PrintCategory unchanged.
        /// </summary>
        public void SetAppSDKName(AppTypeSDK appSDK)
        {
            switch (appSDK)
            {
                case AppTypeSDK.JavaScript:
                    AppSDKName = "DYMO.Javascript.SDK";
                    PrintCategory = EEventCategory.ApiJavaScriptSDK;
                    break;
                case AppTypeSDK.WordAddIn:
                    AppSDKName = "DYMO.Word.AddIn";
                    PrintCategory = EEventCategory.ApiWordAddIn;
                    break;
                case AppTypeSDK.WindowsSDK:
                    AppSDKName = "DYMO.Windows.SDK";
                    PrintCategory = EEventCategory.ApiSDK;
                    break;
            }
        }


        #region Direct Label Status
        /// <summary>
        /// Returns false when no factory printer has the name or the printer has no communication
        /// object. Otherwise the result is whether that object implements IRollStatus.
        /// </summary>
        public Task<bool> IsRollStatusSupported(string printerName)
        {
            bool isSupported = false;
            var myPrinter = _printFactInstance.Printers.FirstOrDefault(f => f.Name == printerName);

            if (myPrinter?.PrinterCommunication != null)
            {
                isSupported = myPrinter.PrinterCommunication is IRollStatus;
            }
            return Task.FromResult(isSupported);
        }
        /// <summary>
        /// Returns null unless the printer exists and its communication object implements both
        /// ISDKHelperMethods and IRollStatus. If the consumable is null, SKU and Name stay null and
        /// LabelsRemaining stays 0, but RollStatus is still set.
        /// </summary>
        public async Task<IRollStatusInPrinter> GetRollStatusInPrinter(string printerName)
        {
            RollStatusInPrinter res = null;
            var myPrinter = _printFactInstance.Printers.FirstOrDefault(f => f.Name == printerName);
            var helper = myPrinter?.PrinterCommunication as ISDKHelperMethods;

            if (helper != null)
            {

                var printComm = myPrinter.PrinterCommunication as IRollStatus;

                if (printComm != null)
                {
                    var consumable = await helper.GetCurrentConsumable();

                    res = new RollStatusInPrinter();

                    if (consumable != null)
                    {
                        res.SKU = consumable.SKU;
                        res.Name = consumable.Name;
                        res.LabelsRemaining = printComm.LabelsRemaining;
                    }

                    // A validity value not listed below leaves RollStatus null.
                    switch (printComm.RollValidity)
                    {
                        case ERollValidity.RollDetected:
                            {
                                res.RollStatus = "A valid roll has been detected.";
                            }
                            break;
                        case ERollValidity.RollNotDetected:
                            {
                                res.RollStatus = "Labels roll not detected.";
                            }
                            break;
                        case ERollValidity.NotPresent:
                            {
                                res.RollStatus = " A labels roll is not present in the printer.";
                            }
                            break;

                    }
                }
            }
            return res;
        }

        #endregion

        #region Helpers
        /// <summary>
        /// method to refresh printer factory with corresponding method for each type
        /// </summary>
        private void RefreshPrinters()
        {
            _printFactInstance.RefreshPrinters();
        }
        #endregion
    }

    /// <summary>
    /// The RollStatus setter is internal, so code outside this assembly can only read it.
    /// </summary>
    internal class RollStatusInPrinter : IRollStatusInPrinter
    {
        public string SKU { get; set; }
        public string Name { get; set; }
        public int LabelsRemaining { get; set; }
        public string RollStatus { get; internal set; }
    }
}
