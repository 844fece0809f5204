// The device: plays the Android phone that runs the app's head (PricelistMobile.Android) on the stand-ins. It has a screen, folders for
// the app's data, an Android version, one main thread (a looper), a launcher, the permission question, snackbars and a mail
// app. After each burst of main-thread work it prints the shown screen as text, from "== Page" to "--", numbering what
// takes a touch; it takes typed commands: tap N, type N TEXT, back, home, open, quit.
// Run: dotnet run --project stubs/Device -- [--server BASE] [--phone | --tablet] [--android VERSION] [--data DIR]
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Android;
using Android.App;
using Android.Content;
using PricelistMobile;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using FormsApplication = Xamarin.Forms.Application;

namespace Handset
{
    // Android's looper: the main thread runs what is posted to it, in order; when it has been quiet for a moment
    // after some work, it calls idle.
    class Looper : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        public bool bWorked;

        public override void Post(SendOrPostCallback d, object state)
        {
            queue.Add(() => d(state));
        }

        public override SynchronizationContext CreateCopy()
        {
            // Returns this same looper, not a new plain context as the base SynchronizationContext
            // does, so work posted through a copy still runs on the main thread.
            return this;
        }

        public void Run(Action idle)
        {
            while (true)
            {
                try
                {
                    // Idle runs only after 150 ms with nothing taken, and only once per burst of
                    // work. Android's MessageQueue instead calls its idle handlers as soon as the
                    // queue has nothing due.
                    if (queue.TryTake(out Action work, 150))
                    {
                        work();
                        bWorked = true;
                    }
                    else if (bWorked)
                    {
                        bWorked = false;
                        idle();
                    }
                }
                catch (Exception e)
                {
                    // As Android: an exception that reaches the looper stops the app.
                    Console.Error.WriteLine(e);
                    Console.Out.Write("== crash\n" + e.GetType().Name + ": " + e.Message + "\n--\n");
                    Environment.Exit(1);
                }
            }
        }
    }

    static class Program
    {
        static readonly Looper oLooper = new Looper();
        static readonly ConditionalWeakTable<Element, object> renderers = new ConditionalWeakTable<Element, object>();
        static readonly ConditionalWeakTable<ListView, Dictionary<object, Cell>> cells = new ConditionalWeakTable<ListView, Dictionary<object, Cell>>();
        static List<ExportRendererAttribute> lstExports;
        static Type tActivity;
        static Activity oActivity;
        static string sState = "";
        static string sOutbox;
        static double dWidth, dHeight;
        static List<string> lstMail;
        static StringBuilder oScreen;
        static List<(Element element, Action touch)> lstTouches = new List<(Element, Action)>();
        static List<string> lstRowTexts;

        static int Main(string[] args)
        {
            string sServer = null, sAndroid = "10", sData = Path.Combine(Path.GetTempPath(), "pricelist-device");
            bool bTablet = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--server": sServer = args[++i].TrimEnd('/'); break;
                    case "--tablet": bTablet = true; break;
                    case "--phone": bTablet = false; break;
                    case "--android": sAndroid = args[++i]; break;
                    case "--data": sData = args[++i]; break;
                    default:
                        Console.Error.WriteLine("usage: Device [--server BASE] [--phone | --tablet] [--android VERSION] [--data DIR]");
                        return 2;
                }
            }

            // The screen: a phone 1080x1920 at density 3 (360x640 dp) or a tablet 1600x2560 at density 2 (800x1280 dp).
            Phone.iWidthPixels = bTablet ? 1600 : 1080;
            Phone.iHeightPixels = bTablet ? 2560 : 1920;
            Phone.fDensity = bTablet ? 2 : 3;
            dWidth = Phone.iWidthPixels / Phone.fDensity;
            dHeight = Phone.iHeightPixels / Phone.fDensity;
            Phone.oAndroidVersion = Version.Parse(sAndroid.Contains('.') ? sAndroid : sAndroid + ".0");

            // The app's data: its private files folder (Properties kept there), the external storage and the mail app's outbox.
            Phone.sFilesDir = Directory.CreateDirectory(Path.Combine(sData, "files")).FullName;
            Phone.sExternalDir = Directory.CreateDirectory(Path.Combine(sData, "sdcard")).FullName;
            Phone.sPermissionsFile = Path.Combine(sData, "permissions");
            sOutbox = Directory.CreateDirectory(Path.Combine(sData, "outbox")).FullName;
            FormsApplication.PropertiesFile = Path.Combine(Phone.sFilesDir, "PropertyStore.forms");
            Phone.StartActivity = MailApp;

            if (sServer != null)
            {
                Servant.SERVICE_PATH = sServer + "/PricelistServices/api";
                Servant.ATTACHMENT_URL = sServer + "/Mirror/Doc/";
            }

            // The installed app: the head's assembly with its manifest and resources beside it.
            Assembly oHead = Assembly.Load("PricelistMobile.Android");
            Phone.sAppDir = Path.GetDirectoryName(oHead.Location);
            // Single throws unless exactly one activity is marked MainLauncher. Android allows
            // several launcher activities to be declared.
            tActivity = oHead.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

            SynchronizationContext.SetSynchronizationContext(oLooper);
            oLooper.Post(_ => Launch(), null);
            new Thread(() =>
            {
                string sLine;
                while ((sLine = Console.ReadLine()) != null)
                {
                    string sCommand = sLine;
                    oLooper.Post(_ => Command(sCommand), null);
                }
                oLooper.Post(_ => Environment.Exit(0), null);
            }) { IsBackground = true }.Start();
            oLooper.Run(Print);
            return 0;
        }

        // The launcher's tap: the MainLauncher activity is created.
        static void Launch()
        {
            sState = "";
            oActivity = (Activity)Activator.CreateInstance(tActivity);
            oActivity.Create();
        }

        // A command acts on the screen as it is now: one not yet printed is printed first.
        static void Command(string sLine)
        {
            if (oLooper.bWorked)
            {
                oLooper.bWorked = false;
                Print();
            }
            lstMail = null;
            string[] asWords = sLine.Trim().Split(' ', 3);
            int.TryParse(asWords.Length > 1 ? asWords[1] : "", out int iNumber);
            (Element element, Action touch) oTarget = iNumber > 0 && iNumber <= lstTouches.Count ? lstTouches[iNumber - 1] : default;
            switch (asWords[0])
            {
                case "tap" when oTarget.touch != null:
                    oTarget.touch();
                    break;
                case "type" when oTarget.element is Entry oEntry:
                    oEntry.Text = asWords.Length > 2 ? asWords[2] : "";
                    break;
                case "back":
                    Back();
                    break;
                case "home" when sState == "":
                    sState = "background";
                    FormsApplication.Current.SendSleep();
                    break;
                case "open" when sState == "finished":
                    Launch();
                    break;
                case "open" when sState == "background":
                    sState = "";
                    FormsApplication.Current.SendResume();
                    break;
                case "quit":
                    Environment.Exit(0);
                    break;
                case "":
                    break;
                default:
                    Console.WriteLine("!! can't: " + sLine);
                    break;
            }
        }

        // The back key: answers the open question or alert with no, else goes to the app; unhandled, the activity finishes.
        static void Back()
        {
            if (sState != "")
                return;
            if (Phone.oPermissionRequest != null)
                Phone.oPermissionRequest.Answer(false);
            else if (AlertArguments.Open.Count > 0)
                AlertArguments.Open.Last().SetResult(false);
            else if (!FormsApplication.Current.MainPage.SendBackButtonPressed())
            {
                sState = "finished";
                FormsApplication.Current.SendSleep();
            }
        }

        // The device's mail app: takes the send intents, keeps each message in the outbox and shows the last one.
        static void MailApp(Intent oIntent)
        {
            // When no activity resolves, this throws InvalidOperationException. Android instead
            // throws ActivityNotFoundException.
            if (oIntent.ResolveActivity(oActivity.PackageManager) == null)
                throw new InvalidOperationException("No Activity found to handle Intent " + oIntent.Action);
            object Extra(string sName) => oIntent.dicExtras.TryGetValue(sName, out object oValue) ? oValue : null;
            string sFolder = Directory.CreateDirectory(Path.Combine(sOutbox, DateTime.Now.ToString("yyyyMMddHHmmssfff"))).FullName;
            lstMail = new List<string>
            {
                "mail to: " + string.Join(", ", (string[])Extra(Intent.ExtraEmail) ?? new string[0]),
                "mail subject: " + Extra(Intent.ExtraSubject),
                "mail text: " + OneLine(Extra(Intent.ExtraText)?.ToString()),
            };
            object oStreams = Extra(Intent.ExtraStream);
            foreach (Android.Net.Uri oUri in oStreams as IEnumerable ?? (oStreams == null ? new object[0] : new[] { oStreams }))
            {
                string sFile = Phone.dicContentFiles.TryGetValue(oUri.ToString(), out string sPath) ? sPath : oUri.Path;
                if (File.Exists(sFile))
                    File.Copy(sFile, Path.Combine(sFolder, Path.GetFileName(sFile)), true);
                lstMail.Add("mail attachment: " + Path.GetFileName(sFile) + (File.Exists(sFile) ? " (" + new FileInfo(sFile).Length + " bytes)" : " (unreadable)"));
            }
            File.WriteAllLines(Path.Combine(sFolder, "message.txt"), lstMail);
        }

        // The screen as text.
        static void Print()
        {
            oScreen = new StringBuilder();
            lstTouches = new List<(Element, Action)>();
            if (sState != "")
            {
                oScreen.AppendLine("== home");
                oScreen.AppendLine(sState == "finished" ? "MainActivity finished: the app is closed" : "the app is in the background");
            }
            else if (FormsApplication.Current?.MainPage is Page oMain)
            {
                oMain.Layout(new Rectangle(0, 0, dWidth, dHeight));
                Page oShown = oMain;
                while (oShown is NavigationPage || oShown is MasterDetailPage)
                    oShown = oShown is NavigationPage oNavigation ? oNavigation.CurrentPage : ((MasterDetailPage)oShown).IsPresented ? ((MasterDetailPage)oShown).Master : ((MasterDetailPage)oShown).Detail;
                oScreen.AppendLine("== " + oShown.GetType().Name);
                var oRequest = Phone.oPermissionRequest;
                List<AlertArguments> lstAlerts = AlertArguments.Open.ToList();
                bool bModal = oRequest != null || lstAlerts.Count > 0;
                Walk(oMain, !bModal);
                if (Phone.oSnackbar is Android.Support.Design.Widget.Snackbar oSnackbar)
                {
                    Line("snackbar: " + oSnackbar.sText);
                    if (oSnackbar.oAction != null)
                        Line("snackbar action: " + oSnackbar.sActionText, bModal ? null : () => { Phone.oSnackbar = null; oSnackbar.oAction(oSnackbar.oView); });
                }
                foreach (AlertArguments oAlert in lstAlerts)
                {
                    bool bTop = oRequest == null && oAlert == lstAlerts.Last();
                    Line("alert: " + oAlert.Title + " | " + OneLine(oAlert.Message));
                    if (oAlert.Accept != null)
                        Line("alert button: " + oAlert.Accept, bTop ? () => oAlert.SetResult(true) : null);
                    if (oAlert.Cancel != null)
                        Line("alert button: " + oAlert.Cancel, bTop ? () => oAlert.SetResult(false) : null);
                }
                if (oRequest != null)
                {
                    Line("permission question: " + string.Join(", ", oRequest.asPermissions));
                    Line("allow", () => oRequest.Answer(true));
                    Line("deny", () => oRequest.Answer(false));
                }
                foreach (string sMail in lstMail ?? new List<string>())
                    Line(sMail);
                if ((oActivity.Window.eFlags & Android.Views.WindowManagerFlags.KeepScreenOn) != 0)
                    Line("screen kept on");
            }
            oScreen.AppendLine("--");
            Console.Out.Write(oScreen.ToString());
            Console.Out.Flush();
        }

        static void Walk(Element oElement, bool bTouchable)
        {
            if (oElement is VisualElement oVisual && !oVisual.IsVisible)
                return;
            object oRenderer = Render(oElement);
            Action oTap = bTouchable ? Tap(oElement) : null;
            switch (oElement)
            {
                case NavigationPage oNavigation:
                    Walk(oNavigation.CurrentPage, bTouchable);
                    return;
                case MasterDetailPage oMasterDetail:
                    Walk(oMasterDetail.IsPresented ? oMasterDetail.Master : oMasterDetail.Detail, bTouchable);
                    // The open panel is a drawer over the detail: a touch on the detail beside it closes it.
                    if (oMasterDetail.IsPresented)
                        Line("beside the panel", bTouchable ? () => oMasterDetail.IsPresented = false : (Action)null);
                    return;
                case Label oLabel:
                    string sText = OneLine(oLabel.FormattedText != null ? oLabel.FormattedText.ToString() : oLabel.Text);
                    lstRowTexts?.Add(sText);
                    Line("label: " + sText, oTap, oElement);
                    return;
                case Button oButton:
                    Line("button: " + oButton.Text, bTouchable && oButton.IsEnabled ? oButton.SendClicked : null, oElement);
                    return;
                case Entry oEntry:
                    Line("entry: " + (oEntry.IsPassword ? new string('*', (oEntry.Text ?? "").Length) : oEntry.Text), bTouchable && oEntry.IsEnabled ? () => oEntry.Focus() : null, oElement);
                    return;
                case Image oImage:
                    var oBitmap = ((oRenderer as IVisualElementRenderer)?.View as Android.Widget.ImageView)?.oBitmap;
                    Line("image: " + oImage.Source + (oBitmap == null ? "" : " (bitmap " + oBitmap.Width + "x" + oBitmap.Height + ")"), oTap, oElement);
                    return;
                case ProgressBar oProgress:
                    Line("progress: " + oProgress.Progress.ToString("0.###", CultureInfo.InvariantCulture));
                    return;
                case ActivityIndicator oIndicator:
                    if (oIndicator.IsRunning)
                        Line("busy");
                    return;
                case WebView oWeb:
                    Line("web: " + (((oRenderer as IVisualElementRenderer)?.View as Android.Webkit.WebView)?.Url));
                    return;
                case ListView oList:
                    Rows(oList, bTouchable);
                    return;
            }
            if (oTap != null)
                Line("tap: " + oElement.GetType().Name, oTap, oElement);
            foreach (Element oChild in oElement.LogicalChildren.ToList())
                Walk(oChild, bTouchable);
        }

        // One line a row: the texts of the cell's labels, then what in the cell takes a touch.
        static void Rows(ListView oList, bool bTouchable)
        {
            Dictionary<object, Cell> dicCells = cells.GetValue(oList, _ => new Dictionary<object, Cell>(ReferenceEqualityComparer.Instance));
            foreach (object oItem in oList.ItemsSource?.Cast<object>().ToList() ?? new List<object>())
            {
                if (!dicCells.TryGetValue(oItem, out Cell oCell))
                {
                    dicCells[oItem] = oCell = oList.CreateCell(oItem);
                    oCell.SendAppearing();
                }
                int iAt = oScreen.Length;
                int iNumber = 0;
                if (bTouchable && oList.IsEnabled)
                {
                    lstTouches.Add((oList, () => oList.NotifyRowTapped(oItem)));
                    iNumber = lstTouches.Count;
                }
                lstRowTexts = new List<string>();
                foreach (Element oChild in oCell.LogicalChildren.ToList())
                    Walk(oChild, bTouchable);
                oScreen.Insert(iAt, (iNumber > 0 ? "[" + iNumber + "] " : "") + "row: " + string.Join(" | ", lstRowTexts.Where(s => !string.IsNullOrEmpty(s))) + Environment.NewLine);
                lstRowTexts = null;
            }
        }

        // Within a row only images and what takes a touch get a line of their own.
        static void Line(string sText, Action oTouch = null, Element oElement = null)
        {
            if (lstRowTexts != null && oTouch == null && !(oElement is Image))
                return;
            string sIndent = lstRowTexts != null ? "  " : "";
            if (oTouch != null)
            {
                lstTouches.Add((oElement, oTouch));
                sText = "[" + lstTouches.Count + "] " + sText;
            }
            oScreen.AppendLine(sIndent + sText);
        }

        static Action Tap(Element oElement)
        {
            if (!(oElement is View oView) || !oView.IsEnabled)
                return null;
            List<TapGestureRecognizer> lstTaps = oView.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            return lstTaps.Count == 0 ? (Action)null : () => lstTaps.ForEach(t => t.SendTapped(oView));
        }

        // The renderer that an [assembly: ExportRenderer] of the loaded assemblies names for the element's type (or the nearest
        // base type), made once.
        internal static object Render(Element oElement)
        {
            lstExports = lstExports ?? AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetCustomAttributes<ExportRendererAttribute>()).ToList();
            if (renderers.TryGetValue(oElement, out object oRenderer))
                return oRenderer;
            for (Type t = oElement.GetType(); t != null; t = t.BaseType)
            {
                ExportRendererAttribute oExport = lstExports.FirstOrDefault(x => x.ElementType == t);
                if (oExport != null)
                {
                    var oNew = (IVisualElementRenderer)Activator.CreateInstance(oExport.RendererType);
                    renderers.Add(oElement, oNew);
                    oNew.SetElement((VisualElement)oElement);
                    return oNew;
                }
            }
            return null;
        }

        static string OneLine(string sText)
        {
            return sText?.Replace("\r\n", "\\n").Replace("\n", "\\n");
        }
    }
}
