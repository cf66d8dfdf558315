/*
 * Wraps the label API's printer factory as a single shared object that keeps a list of
 * application-level printer records and prints labels. Background refreshes and the factory's
 * PrinterFound notifications both add or update records in that static list, and every read or
 * write of it in this class happens under _printerListLock. Each print method follows the same
 * path. It finds the factory printer by name, activates it, sets the roll on twin-roll hardware
 * and builds PrintParameters with analytics. It then recolours and re-resolves the label objects,
 * expands copies for labels that change after printing, and prints and deactivates.
 * SetDataAnalytics and SetAppSDKName only change fields that GetAnalytics reads at print time, so
 * they affect later prints and not ones already sent.
 */
using BrareRel.Enums;
using BrareRel.Interfaces;
using BrareRel.Localisation;
using BrareRel.Model;
using DYMO.CrossPlatform.Common.Helpers;
using DYMO.CrossPlatform.Common.ServiceLocator;
using DYMO.LabelAPI;
using DYMO.LabelAPI.Helpers;
using DYMO.LabelAPI.Interfaces;
using DYMO.LabelAPI.Public.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using IDeviceDiscoveryAgent = DYMO.LabelAPI.Interfaces.IDeviceDiscoveryAgent;
using IDymoLabel = BrareRel.Interfaces.IDymoLabel;
using ILabelObject = DYMO.LabelAPI.Interfaces.ILabelObject;
using IPrinter = DYMO.LabelAPI.Interfaces.IPrinter;
using IRollStatus = DYMO.LabelAPI.Public.Interfaces.IRollStatus;
using TextSpan = DYMO.LabelAPI.TextSpan;

namespace BrareRel.Implementations
{
    public class DymoPrinter : IDymoPrinter
    {
        /// <summary>
        /// Created on first read of Instance and shared by every caller afterwards.
        /// </summary>
        private static IDymoPrinter _instance;
        /// <summary>
        /// Static list of application printer records matched by Name; entries are added or updated
        /// in place and never removed in this class.
        /// </summary>
        private static List<BrareRel.Interfaces.IPrinter> _printersList;

        /// <summary>
        /// Defaults for the Windows SDK; SetAppSDKName overwrites this and PrintCategory together,
        /// and both are copied into every analytics object.
        /// </summary>
        private string AppSDKName = "DYMO.Windows.SDK";
        private EEventCategory PrintCategory = EEventCategory.SDKWindows;

        /// <summary>
        /// Backing field that DeviceDiscoveryAgents fills once and then reuses.
        /// </summary>
        private IEnumerable<Lazy<IDeviceDiscoveryAgent>> _deviceDiscoveryAgents;

        /// <summary>
        /// Instance of printer factory which allows us to access the printers
        /// </summary>
        private PrinterFactory _printFactInstance
        {
            // Not cached here: every access reads PrinterFactory.Instance again.
            get { return PrinterFactory.Instance; }
        }

        /// <summary>
        /// Starts true from the constructor and stays true until SetDataAnalytics changes it.
        /// </summary>
        private bool CanSendData { get; set; }
        private string UserID { get; set; }

        /// <summary>
        ///     List of instantiated device discovery agents
        /// </summary>
        private IEnumerable<Lazy<IDeviceDiscoveryAgent>> DeviceDiscoveryAgents
        {
            // The service locator is asked only once; each agent sits behind a Lazy, so an agent
            // instance is built only when GetCommonSdkPrinter reads its Value.
            get { return _deviceDiscoveryAgents ?? (_deviceDiscoveryAgents = ServiceLocator.Instance.CreateMany<IDeviceDiscoveryAgent>()); }
        }

        /// <summary>
        /// Raised by OnPrinterFound; the bool is true only when at least one previously unknown
        /// printer was recorded during that notification.
        /// </summary>
        public event EventHandler<bool> PrintersFound;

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

        /// <summary>
        /// Constructor which gets called when the singleton object is first created
        /// </summary>
        private DymoPrinter()
        {
            // The list is created before the handler is attached, because OnPrinterFound writes to
            // it. The handler is attached before Initialize, so any PrinterFound raised from then
            // on is handled.
            _printersList = new List<BrareRel.Interfaces.IPrinter>();
            CanSendData = true;
            _printFactInstance.PrinterFound += OnPrinterFound;
            _printFactInstance.Initialize();
        }

        /// <summary>
        /// Gets all printers which are installed on the system
        /// </summary>
        /// <returns>List of available IPrinter objects</returns>
        public IEnumerable<BrareRel.Interfaces.IPrinter> GetPrinters()
        {
            // Refreshes every factory printer in parallel, waits for all of them, then returns a
            // snapshot of the records.
            try
            {
                if (_printFactInstance?.Printers != null)
                {
                    var refreshTasks = new List<Task>();
                    foreach (var printer in _printFactInstance.Printers)
                    {
                        // The refresh tasks run in the background and are all awaited before the
                        // list is returned.
                        refreshTasks.Add(Task.Run(() => AssignPrinterInfo(printer)));
                    }

                    // Blocks the calling thread until every refresh ends; a failed task surfaces
                    // here as an AggregateException, which the catch below logs and wraps.
                    Task.WaitAll(refreshTasks.ToArray());
                }
            }
            catch (Exception ex)
            {
                // The log gets the full exception text, and the thrown exception keeps the
                // original as its InnerException.
                SaveLog("Error getting printers: " + ex.ToString());
                throw new Exception("Error getting printers", ex);
            }

            // A copy taken under the lock, so later background updates cannot change the list
            // while the caller enumerates it.
            lock (_printerListLock)
            {
                return _printersList.ToList();
            }
        }

        /// <summary>
        /// Gets the printer object for the printer name provided
        /// </summary>
        /// <param name="printerName">Name of the printer</param>
        /// <returns>IPrinter</returns>
        public BrareRel.Interfaces.IPrinter GetPrinterStatus(string printerName)
        {
            // Null or empty names return null without touching the factory.
            if (string.IsNullOrEmpty(printerName))
                return null;

            // Case-insensitive match, unlike the print methods, which use exact ==; "printer a"
            // finds a factory printer named "Printer A" here but would find nothing in PrintLabel.
            var printer = _printFactInstance.Printers.FirstOrDefault(p => p.Name.Equals(printerName, StringComparison.OrdinalIgnoreCase));

            if ( printer != null)
            {
                // Blocks until the refresh finishes; AssignPrinterInfo adds a record when none
                // exists, so the lookup below finds one for this printer.
                Task.Run(() => AssignPrinterInfo(printer)).Wait();
                // Looked up by the factory printer's own name, as the list records it.
                lock (_printerListLock)
                {
                    return _printersList.FirstOrDefault(f => f.Name == printer.Name);
                }
            }

            return null;
        }

        /// <summary>
        /// Prints the label supplied with the specified parameters
        /// </summary>
        /// <param name="label">IDymoLabel object</param>
        /// <param name="printerName">Printer name</param>
        /// <param name="copies">Number of copies</param>
        /// <param name="collate">Sets collate true false</param>
        /// <param name="mirror">Sets mirror image true or false</param>
        /// <param name="rollSelected">0 for Auto, 1 for First Roll, 2 for Second Roll</param>
        /// <param name="chainMarks">Sets chain marks</param>
        /// <param name="barcodeGraphsQuality">Sets barcode print quality to better than text</param>
        /// <returns>True if printing is successful otherwise false</returns>
        public async Task <bool> PrintLabel(IDymoLabel label, string printerName, int copies = 1, bool collate = false, bool mirror = false,
           int rollSelected = 0, bool chainMarks = false, bool barcodeGraphsQuality = false)
        {
            bool status = false;

            // Only the concrete DymoLabel carries _instanceLabel; any other IDymoLabel
            // implementation, or null, returns false with nothing printed.
            DymoLabel labelObj = label as DymoLabel;

            if (labelObj != null)
            {
                // Exact, case-sensitive name match; when nothing matches the method returns false.
                var printer = _printFactInstance.Printers.FirstOrDefault(f => f.Name == printerName);
                // 0 maps to kRoll1GetNextAvailableRoll2 and 1 maps to kRoll1. Every other value,
                // including negatives, falls through to kRoll2.
                ERollSelection rollSel = rollSelected == 0 ?
                   ERollSelection.kRoll1GetNextAvailableRoll2 : rollSelected == 1 ? ERollSelection.kRoll1 :
                   ERollSelection.kRoll2;
                // barcodeGraphsQuality only chooses between the two quality levels; the Durable
                // check below can still raise it.
                EPrintQuality prntQuality = barcodeGraphsQuality ? EPrintQuality.kPrintQualityBetterThanText : EPrintQuality.kPrintQualityText;

                if (printer != null)
                {
                    // Activation comes before roll selection and printing; PrintAndPostPrint
                    // deactivates the printer after the print.
                    await printer.ActivateCurrentPrinter(true);

                    // Only communications that implement IRollSelection get the roll set directly;
                    // the same test marks a record as IsTwinTurbo in AssignPrinterProperties.
                    if (printer.PrinterCommunication is IRollSelection changeRoll)
                    {
                        changeRoll.SetRollSelection(rollSel);
                    }

                    // Zero or negative copies become 1.
                    PrintParameters prms = new PrintParameters
                    {
                        Copies = copies > 0 ? copies : 1,
                        Collate = collate,
                        Mirror = mirror,
                        RollSelection = rollSel,
                        PrintAnalytics = GetAnalytics(printer, labelObj._instanceLabel),
                        UseChainMarks = chainMarks,
                        PrintQuality = prntQuality,
                        PrintDensity = EPrintDensity.kPrintDensityDefault,
                        IsDurable = false
                    };

                    // Exact string comparison; a Durable label forces BetterThanText whatever
                    // barcodeGraphsQuality was.
                    if (labelObj._instanceLabel.LabelInfo.Material == "Durable")
                    {
                        prms.IsDurable = true;
                        prms.PrintQuality = EPrintQuality.kPrintQualityBetterThanText;
                    }

                    // Both calls change the caller's label in place before it is printed.
                    SetContinuousBlackColor(labelObj._instanceLabel);
                    SetBarcodeResolution(labelObj._instanceLabel, printerName);

                    // True when any object on the label implements IUpdateAfterPrint.
                    bool isUpdatable = labelObj._instanceLabel.LayoutManager.LabelObjects.OfType<IUpdateAfterPrint>().Count() > 0;
                    List<ILabel<ILayoutManager>> updatedlabelCollection = new List<ILabel<ILayoutManager>>();
                    if (isUpdatable)
                    {
                        // HandleUpdateAfterPrint reads prms.Copies, so Copies is reset only
                        // afterwards. With copies = 3 the list holds three label instances, and
                        // each is printed once instead of one label being printed three times.
                        updatedlabelCollection = HandleUpdateAfterPrint(prms, new List<ILabel<ILayoutManager>> { labelObj._instanceLabel }).ToList();
                        prms.Copies = 1;
                    }
                    else
                    {
                        updatedlabelCollection.Add(labelObj._instanceLabel);
                    }

                    await PrintAndPostPrint(printer, updatedlabelCollection, prms);

                    // Reached only when printing finished without throwing; exceptions from Print
                    // reach the caller after deactivation.
                    status = true;
                }
            }

            return status;
        }

        /// <summary>
        /// Prints the label based on the web printing parameters sent from the cloud.
        /// It returns true if the printing was successful else returns false. 
        /// </summary>
        public async Task<bool> WebPrintLabel(IDymoLabel label, WebPrintParameters printParam)
        {
            // Same flow as PrintLabel, except roll and quality come straight from printParam,
            // Collate and chain marks are fixed to false, and DymoBitmap is passed through.
            var labelObj = label as DymoLabel;

            if (labelObj == null)
                return false;

            bool status = false;

            // Exact, case-sensitive match on printParam.PrinterName; no match returns false.
            var printer = _printFactInstance.Printers.FirstOrDefault(f => f.Name == printParam.PrinterName);
            ERollSelection rollSel = printParam.RollSelection; 
            EPrintQuality prntQuality = printParam.PrintQuality ;

            if (printer != null)
            {
                await printer.ActivateCurrentPrinter(true);

                if (printer.PrinterCommunication is IRollSelection changeRoll)
                {
                    changeRoll.SetRollSelection(rollSel);
                }

                PrintParameters printingParams = new PrintParameters
                {
                    Copies = printParam.NumCopies > 0 ? printParam.NumCopies : 1,
                    Collate = false,
                    Mirror = printParam.Mirror,
                    RollSelection = rollSel,
                    PrintAnalytics = GetAnalytics(printer, labelObj._instanceLabel),
                    UseChainMarks = false,
                    PrintQuality = prntQuality,
                    PrintDensity = EPrintDensity.kPrintDensityDefault,
                    IsDurable = false,
                    DymoBitmap = printParam.DymoBitmap
                };

                if (labelObj._instanceLabel.LabelInfo.Material == "Durable")
                {
                    printingParams.IsDurable = true;
                    printingParams.PrintQuality = EPrintQuality.kPrintQualityBetterThanText;
                }

                SetContinuousBlackColor(labelObj._instanceLabel);
                SetBarcodeResolution(labelObj._instanceLabel, printParam.PrinterName);

                bool isUpdatable = labelObj._instanceLabel.LayoutManager.LabelObjects.OfType<IUpdateAfterPrint>().Count() > 0;
                List<ILabel<ILayoutManager>> updatedlabelCollection = new List<ILabel<ILayoutManager>>();
                if (isUpdatable)
                {
                    // With Collate false, copies of the single label are placed one after another,
                    // then printed one at a time.
                    updatedlabelCollection = HandleUpdateAfterPrint(printingParams, new List<ILabel<ILayoutManager>> { labelObj._instanceLabel }).ToList();
                    printingParams.Copies = 1;
                }
                else
                {
                    updatedlabelCollection.Add(labelObj._instanceLabel);
                }

                await PrintAndPostPrint(printer, updatedlabelCollection, printingParams);

                status = true;
            }
            return status;
        }

        /// <summary>
        /// Prints the a collection of ILabels.
        /// </summary>
        public async Task<bool> PrintLabel(IEnumerable<IDymoLabel> labelsCollection, string printerName, int copies = 1, bool collate = false,
            bool mirror = false, int rollSelected = 0, bool chainMarks = false, bool barcodeGraphsQuality = false)
        {
            // False is returned for a null or empty collection, or when no printer matches.
            bool status = false;

            //Batch 
            if (labelsCollection != null && labelsCollection.Count() > 0)
            {
                var printer = _printFactInstance.Printers.FirstOrDefault(f => f.Name == printerName);
                ERollSelection rollSel = rollSelected == 0 ?
                   ERollSelection.kRoll1GetNextAvailableRoll2 : rollSelected == 1 ? ERollSelection.kRoll1 :
                   ERollSelection.kRoll2;
                EPrintQuality prntQuality = barcodeGraphsQuality ? EPrintQuality.kPrintQualityBetterThanText : EPrintQuality.kPrintQualityText;

                // The cast is deferred, so labels is evaluated again each time it is enumerated
                // below; entries that are not DymoLabel come out as null.
                var labels = labelsCollection.Select(s => s as DymoLabel);

                if (printer != null)
                {
                    await printer.ActivateCurrentPrinter(true);

                    if (printer.PrinterCommunication is IRollSelection changeRoll)
                    {
                        changeRoll.SetRollSelection(rollSel);
                    }

                    PrintParameters prms = new PrintParameters
                    {
                        Copies = copies > 0 ? copies : 1,
                        Collate = collate,
                        Mirror = mirror,
                        RollSelection = rollSel,
                        PrintAnalytics = GetAnalytics(printer, labels.FirstOrDefault()._instanceLabel),
                        UseChainMarks = chainMarks,
                        PrintQuality = prntQuality,
                        PrintDensity = EPrintDensity.kPrintDensityDefault,
                        IsDurable = false
                    };

                    // Only the first label's material decides Durable and quality for every label
                    // in the batch.
                    if (labels.FirstOrDefault()._instanceLabel.LabelInfo.Material == "Durable")
                    {
                        prms.IsDurable = true;
                        prms.PrintQuality = EPrintQuality.kPrintQualityBetterThanText;
                    }

                    bool isUpdatable = false;

                    // Colour and barcode adjustments are applied to every label in the batch.
                    foreach (var label in labels)
                    {
                        SetContinuousBlackColor(label._instanceLabel);
                        SetBarcodeResolution(label._instanceLabel, printerName);

                        // With |= one updatable label is enough to send the whole batch through
                        // copy expansion.
                        isUpdatable |= label._instanceLabel.LayoutManager.LabelObjects.OfType<IUpdateAfterPrint>().Count() > 0;
                    }

                    List<ILabel<ILayoutManager>> updatedlabelCollection = new List<ILabel<ILayoutManager>>();

                    if (isUpdatable)
                    {
                        // With copies = 2 and labels A and B, collate gives clones A, B, A, B, and
                        // no collate gives A, clone of A, B, clone of B; Copies then becomes 1.
                        updatedlabelCollection.AddRange(HandleUpdateAfterPrint(prms, labels.Select(s => s._instanceLabel)));
                        prms.Copies = 1;
                    }
                    else
                    {
                        updatedlabelCollection = labels.Select(s => s._instanceLabel).ToList();
                    }

                    await PrintAndPostPrint(printer, updatedlabelCollection, prms);
                    status = true;
                }
            }

            return status;
        }

        /// <summary>
        /// Returns true if the selected printer supports roll status feature. 
        /// </summary>
        public bool IsRollStatusSupported(string printerName)
        {
            bool isSupported = false;

            // False when no printer matches or its communication object is null.
            var printer = _printFactInstance.Printers.FirstOrDefault(f => f.Name == printerName);

            if (printer?.PrinterCommunication != null)
            {
                isSupported = printer.PrinterCommunication is IRollStatus;
            }

            return isSupported;
        }

        /// <summary>
        /// Gets the roll status from the printer if the protocol on the printer is capable for getting roll status
        /// </summary>
        public async Task<IRollStatusInPrinter> GetRollStatusInPrinter(string printerName)
        {
            // Null when no printer has this exact name.
            var printer = _printFactInstance.Printers.FirstOrDefault(p => p.Name == printerName);
            if (printer == null)
                return null;

            // A disconnected printer gets a kPrinterNotPresent status straight away, and the roll
            // properties are not read.
            if (printer.PrinterCommunication is IPrinterInfo pInfo &&
                    !pInfo.IsConnected)
            {
                return new RollStatusInPrinter()
                {
                    RollStatus = Strings.LabelsRollNotPresentInPrinter,
                    RollValidity = ERollValidity.kPrinterNotPresent
                };
            }

            // The roll properties are read on a thread-pool thread and awaited.
            if (printer.PrinterCommunication is IRollStatus rollStatus)
            {
                return await Task.Run(() =>
                {
                    RollStatusInPrinter rollStatusInPrinter = new RollStatusInPrinter()
                    {
                        SKU = rollStatus.SkuNumber,
                        Name = rollStatus.CurrentConsumable?.Name,
                        LabelsRemaining = rollStatus.LabelsRemaining,
                        RollValidity = rollStatus.RollValidity
                    };

                    // Validity values other than these three leave RollStatus unset while
                    // RollValidity still carries the raw value.
                    switch (rollStatus.RollValidity)
                    {
                        case ERollValidity.kValid:
                            rollStatusInPrinter.RollStatus = Strings.ValidRollDetected;
                            break;
                        case ERollValidity.kRollNotPresent:
                            rollStatusInPrinter.RollStatus = Strings.LabelsRollNotDetected;
                            break;
                        case ERollValidity.kPrinterNotPresent:
                            rollStatusInPrinter.RollStatus = Strings.LabelsRollNotPresentInPrinter;
                            break;
                    }

                    return rollStatusInPrinter;
                });
            }

            // Null when the communication object does not implement IRollStatus.
            return null;
        }

        /// <summary>
        /// Object used for locking a list of printers so that only one task at a time can access the list
        /// Prevents any potential concurrency issues.
        /// </summary>
        private readonly object _printerListLock = new object();

        /// <summary>
        /// Private class member for picking up information about a printer by calling the library functions 
        /// and updates the _printerList in an Asynchronous manner
        /// </summary>
        private  async Task AssignPrinterInfo(IPrinter printer)
        {
            // Both default to false, so a printer whose communication lacks IPrinterInfo is
            // recorded as not connected and not local.
            bool connected = false;
            bool localPrinter = false;
            var printComm = printer.PrinterCommunication;
            if (printComm is IPrinterInfo pi)
            {
                try
                {
                    // A failed refresh is only logged; IsConnected and IsNetworkPrinter are still
                    // read afterwards.
                    await pi.RefreshPrinterConnection();
                }
                catch (Exception ex)
                {
                    SaveLog( string.Format("Error refreshing printer connection: {0}, {1}", printer.Name, ex));
                }
                connected = pi.IsConnected;
                localPrinter = !pi.IsNetworkPrinter;
            }

            // The existence check and the add share one lock, so concurrent refreshes of the same
            // printer cannot add two records with one name.
            lock (_printerListLock)
            {
                // Exact name match, the same key GetPrinterStatus and OnPrinterFound use.
                var existSdkPrinter = _printersList.FirstOrDefault(f => f.Name == printer.Name);

                if (null == existSdkPrinter)
                {
                    // This is a new printer that was not already available
                    var newPrinter = new BrareRel.Model.Printer();
                    AssignPrinterProperties(newPrinter, printer, localPrinter, connected);

                    _printersList.Add(newPrinter);
                }
                else
                {
                    // Existing records are updated through the same assignment, so repeated
                    // refreshes change values rather than adding entries.
                    AssignPrinterProperties(existSdkPrinter, printer, localPrinter, connected);
                }
            }
        }

        /// <summary>
        /// Assigns the printer properties for a printer object to be used for accessing printer status and printers
        /// </summary>
        private void AssignPrinterProperties (BrareRel.Interfaces.IPrinter targetPrinter, IPrinter printer, bool localPrinter, bool connected)
        {
            targetPrinter.Name = printer.Name;
            targetPrinter.DriverName = printer.DriverName;
            // Twin-roll capability is inferred from the communication object implementing
            // IRollSelection.
            targetPrinter.IsTwinTurbo = printer.PrinterCommunication is IRollSelection;
            targetPrinter.IsLocal = localPrinter;
            targetPrinter.IsAutoCutSupported = printer.IsAutoCutterSupported();
            targetPrinter.IsConnected = connected;
            // A kLabelManager family printer, or a driver name containing "DUO Tape" with that
            // exact casing, becomes "TapePrinter"; every other printer becomes
            // "LabelWriterPrinter".
            targetPrinter.PrinterType = (printer.PrinterFamily == EPrinterFamily.kLabelManager
                                        || printer.DriverName.Contains("DUO Tape"))
                                        ? "TapePrinter"
                                        : "LabelWriterPrinter";
        }

        private SdkPrinter GetCommonSdkPrinter(string printerName)
        {
            SdkPrinter printer = null;
            // printer is reassigned for each SDK discovery agent, so the result comes from the
            // last such agent and is null if that agent has no match.
            foreach (var agent in DeviceDiscoveryAgents)
            {
                IDeviceDiscoveryAgent instance = null;
                try
                {
                    // Reading Value builds the agent; a TargetInvocationException leaves instance
                    // null, and any other exception propagates.
                    instance = agent.Value;
                }
                catch (TargetInvocationException)
                {
                    // ignoring a failure to create an agent instance.
                }

                // Agents whose construction failed are skipped.
                if (agent.IsValueCreated && instance != null)
                {
                    if (instance is ISdkDeviceDiscoveryAgent sdkDeviceDiscovery)
                    {
                        printer = sdkDeviceDiscovery.SdkPrinters.FirstOrDefault(sp => sp.PrinterName == printerName);
                    }
                }
            }

            return printer;
        }

        /// <summary>
        /// Function called on the event for a printer being found
        /// </summary>
        private async void OnPrinterFound(object sender, IPrinter e)
        {
            // A null sender returns without checking printers or raising PrintersFound.
            if ( sender == null )
            {
                return;
            }

            bool newPrinterFound = false;

            // The event argument is not used; every factory printer is checked against the known
            // records.
            foreach (var printer in _printFactInstance.Printers)
            {
                bool knownPrinter;
                lock (_printerListLock)
                {
                    // Only the membership check takes the lock, because AssignPrinterInfo awaits
                    // and C# forbids await inside a lock block; AssignPrinterInfo takes the lock
                    // itself.
                    knownPrinter = _printersList.Any(p => p.Name == printer.Name);
                }

                if ( !knownPrinter)
                {
                    // New printers are refreshed one after another, not in parallel.
                    await AssignPrinterInfo(printer);
                    newPrinterFound = true;
                }
            }
            // Raised on every factory notification once the new printers are recorded, with false
            // when nothing new was added.
            PrintersFound?.Invoke(this, newPrinterFound);
        }

        private void SaveLog(string msg)
        {
            try
            {
                // Appends to LogFile.txt under the user's local application data folder; every
                // failure is swallowed, so logging never throws into callers.
                string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LogFile.txt");

                File.AppendAllText(filePath, msg + Environment.NewLine);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Calls print and deactivates the printer afterwards.
        /// Calling await ensures we wait for the printer communication to finish before responding back to the user
        /// </summary>
        private async Task PrintAndPostPrint(IPrinter printer, List<ILabel<ILayoutManager>> labelsToPrint, PrintParameters printParams)
        {
            // Deactivation waits until Print has completed, and runs even when Print throws.
            try
            {
                // Exceptions from Print still propagate after the finally block runs.
                await printer.Print(labelsToPrint, printParams);
            }
            finally
            {
                await printer.DeactivateCurrentPrinter();
            }
        }

        /// <summary>
        /// Affects only continuous layouts, and only text spans whose brush is exactly black.
        /// </summary>
        private void SetContinuousBlackColor(ILabel<ILayoutManager> label)
        {
            //Quick check if the layoutmanager is a continuous layoutmanager else return as this is 
            //only applicable for continuous layout
            if (!(label.LayoutManager is IContinuousLayoutManager))
                return;

            //Perform Black replacement for any black color objects to label black
            foreach (ILabelObject labelObject in label.LayoutManager.LabelObjects)
            {
                if (labelObject is ITextObject textObj)
                {
                    foreach (TextSpan ts in textObj.FormattedText.AllTextSpans)
                    {
                        // Assumes every span's brush is a DYMOSolidColorBrush; any other brush
                        // type makes this cast throw.
                        if (((DYMOSolidColorBrush)ts.FontInformation.FontBrush).Color.Equals(DYMOColor.Black))
                        {
                            // A new brush replaces the span's brush rather than the existing one
                            // being changed.
                            ts.FontInformation.FontBrush = new DYMOSolidColorBrush(DYMOColor.LabelBlack);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives every barcode object the resolution of the named printer so the barcode is
        /// rendered to match it.
        /// </summary>
        private void SetBarcodeResolution(ILabel<ILayoutManager> label, string printer)
        {
            foreach (var labelObject in label.LayoutManager.LabelObjects)
            {
                //Applying correct resolution for better print output quality
                //to ensure the resolution of barcode matches the printer resolution

                if (labelObject is IBaseBarcodeObject bar)
                {
                    try
                    {
                        // The printer lookup is repeated for each barcode object; with no match
                        // the existing ResolutionHint is left unchanged.
                        var ptr = _printFactInstance.Printers.FirstOrDefault(w => w.Name == printer);
                        if (ptr != null)
                        {
                            bar.ResolutionHint = ptr.Resolution;
                        }
                    }
                    catch (Exception)
                    {
                        // 180 is used only when the lookup or assignment throws.
                        bar.ResolutionHint = new Resolution(180);
                    }
                }
            }
        }

        private IEnumerable<ILabel<ILayoutManager>> HandleUpdateAfterPrint(PrintParameters prms, IEnumerable<ILabel<ILayoutManager>> labels)
        {
            // Copies of 1 or less return the input sequence itself, unexpanded.
            int numCopies = prms.Copies;
            if (numCopies > 1)
            {
                List<ILabel<ILayoutManager>> returnedLabels = new List<ILabel<ILayoutManager>>();
                // The collated path clones every copy, including the first, so no original label
                // object is printed.
                if (prms.Collate)
                {
                    for (int cnt = 0; cnt < numCopies; cnt++)
                    {
                        foreach (var label in labels)
                        {
                            returnedLabels.Add(label.Clone() as ILabel<ILayoutManager>);
                        }
                    }
                }
                else
                {
                    // Without collation the original comes first, followed by numCopies minus 1
                    // clones of it.
                    foreach (var label in labels)
                    {
                        returnedLabels.Add(label);
                        for (int numLabels = 1; numLabels < numCopies; numLabels++)
                        {
                            returnedLabels.Add(label.Clone() as ILabel<ILayoutManager>);
                        }
                    }
                }
                return returnedLabels;
            }
            else
            {
                return labels;
            }
        }

        private void RefreshPrinters()
        {
            _printFactInstance.RefreshPrinters(true);
        }

        /// <summary>
        /// Read on every GetAnalytics call, so the values apply only to prints that start
        /// afterwards.
        /// </summary>
        public void SetDataAnalytics(bool sendData, string userID)
        {
            CanSendData = sendData;
            UserID = userID;
        }

        public void SetAppSDKName(AppTypeSDK appSDK)
        {
            // Values outside these three cases leave the previous name and category unchanged.
            switch (appSDK)
            {
                case AppTypeSDK.JavaScript:
                    AppSDKName = "DYMO.Javascript.SDK";
                    PrintCategory = EEventCategory.SDKJS;
                    break;
                case AppTypeSDK.WordAddIn:
                    AppSDKName = "DYMO.Word.AddIn";
                    PrintCategory = EEventCategory.Word;
                    break;
                case AppTypeSDK.WindowsSDK:
                    AppSDKName = "DYMO.Windows.SDK";
                    PrintCategory = EEventCategory.SDKWindows;
                    break;
            }
        }

        private DYMOPrintAnalytics GetAnalytics(IPrinter ptr, ILabel<ILayoutManager> label, int numLabels = 1)
        {
            var analytics = new DYMOPrintAnalytics();
            // An empty UserID gets a new random GUID for every analytics object, so separate
            // prints do not share an ID.
            analytics.UniqueUserID = String.IsNullOrEmpty(UserID) ? Guid.NewGuid().ToString() : UserID;
            analytics.SendData = CanSendData;
            // No caller here passes numLabels, so every print reports 1 whatever the copy count.
            analytics.NumberOfLabelsPrinted = numLabels;
            analytics.PaperName = label.PaperInfo.Name;
            analytics.PrinterDriverName = ptr.DriverName;
            analytics.PrintAction = EPrintAction.NonPPUPrint;
            analytics.EventCategory = PrintCategory;
            analytics.SetAppName(AppSDKName);
            return analytics;
        }
    }
}
