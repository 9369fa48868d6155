/*
 * Starts a WPF application and gates it behind a sequence of startup checks. Main reads a product
 * definition XML from the command line to choose a splash image and palette, then builds App; the
 * constructor merges shared style dictionaries, refuses to run when another instance owns a named
 * event, stamps a build number and wires exception handlers. Application_Startup is attached
 * before Run; it swaps the brush palette, reconciles registration with an online subscription
 * check, shows splash windows, a GPU check, a EULA and a registration dialog, then either shuts
 * down or shows the main window. Static fields carry state between Main, the constructor and
 * Application_Startup. Native imports back the single-instance test and a low-level keyboard hook
 * procedure.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;
using Components.UI.Controls.DepricatedComponents;
using Framework.Helper;
using Framework.UI.Admin;
using Framework;
using Components.UI.WindowedControls;
using Microsoft.Win32;
using System.Globalization;
using System.Collections.Generic;
using Components.UI.Styles;
using Framework.UI;
using FrameWork.Versions.Base.CLR;
using Framework.UI.Localization;
using System.Windows.Input;
using Framework.UI.Graphics;
using Components.UI.Holoset.Models;
using Components.LiveSet.Preview.CLR;

namespace VSE
{
	/// <summary>
	/// Holds both the entry point and the startup pipeline, so the order Main → constructor →
	/// Startup event → Application_Startup is what every later step depends on.
	/// </summary>
	public class App : System.Windows.Application
	{
		#region Fields

		/// <summary>
		/// Code that GetLastWin32Error reports when CreateEvent opens an already existing named
		/// event instead of creating one; CheckSingletonProcess compares against it.
		/// </summary>
		private const int ERROR_ALREADY_EXISTS = 183;

		public const int DaysToWarnAboutSubscription = 50;

		/// <summary>
		/// Set to false in the constructor. Application_Startup reads it: when true, the
		/// registration dialog is still shown but its result cannot stop startup.
		/// </summary>
		internal bool IsWithinDevelopment;
		/// <summary>
		/// Static because the constructor returns early, before any handlers are attached, and Main
		/// must read the outcome right after `new App()` to skip attaching Startup and calling Run.
		/// </summary>
		private static bool ms_AbortingStartup;
		/// <summary>
		/// One splash window per screen, created in Application_Startup and closed and cleared on
		/// every path out of that method.
		/// </summary>
		private static List<TricasterSplashWindow> ms_splashWindows;
		/// <summary>
		/// Decoded from the assembly version in InitBuildNumber.
		/// </summary>
		private DateTime BuildDate;
		/// <summary>
		/// Filled in Application_Startup; its ProductID goes to the renewal dialog, with an empty
		/// string used when it is null.
		/// </summary>
		private static ProductConfig m_ProductConfig;
		/// <summary>
		/// Palette name read from the product XML; when non-empty it names the folder the
		/// replacement brush dictionary is loaded from.
		/// </summary>
		private static string m_PaletteName;
		#endregion Fields

		public App()
		{
			// Later relative file paths resolve against the executable's folder rather than
			// whatever directory the process was launched from.
			Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));

			// Only the current thread's culture is fixed, and the `false` argument ignores user
			// overrides, so formatting such as the build-number string does not vary with machine
			// settings.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US", false);

			// Runs before the single-instance check, so even a second instance that is about to
			// abort still loads every style dictionary.
			EnsureApplicationResources();

			// Don't Allow more than one instance
			if (!CheckSingletonProcess())
			{
				// Find the external from the process list
				Process[] process_collection = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location));

				// Loop through the resulting array searching for any instance except this one
				for (int iproc = 0; iproc < process_collection.Count(); iproc++)
				{
					// Bring the window to the front
					if (process_collection[iproc].Id != Process.GetCurrentProcess().Id)
					{
						// this will move the window to the front of the window's Z order and activate the window.
						SetForegroundWindow(process_collection[iproc].MainWindowHandle);
					}

					// Show the window
					ShowWindow(process_collection[iproc].MainWindowHandle, 3); // 3 = SW_SHOWMAXIMIZED
				}

				// The constructor returns without stamping a build number or attaching handlers;
				// Main sees this flag and never calls Run, so this instance exits.
				ms_AbortingStartup = true;

				return;
			}

			InitBuildNumber();

			IsWithinDevelopment = false;

			// The AppDomain handler is empty, so an exception on a non-UI thread still ends the
			// process.
			System.AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(App_UnhandledException);
			// All three dispatcher handlers set Handled, so exceptions on the UI thread are
			// swallowed and the application keeps running; AppDispatcherUnhandledException also
			// shows the exception text.
			Application.Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(HandleUnhandledException);
			Application.Current.Dispatcher.UnhandledException += new DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
			Application.Current.Exit += new ExitEventHandler(App_Exit);
			Application.Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(AppDispatcherUnhandledException);
		}

		/// <summary>
		/// Swallows the exception without logging or showing it.
		/// </summary>
		void HandleUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			e.Handled = true;
		}

		public readonly string RegistrationKey = "Software\\ZennoNia\\ZennoNiaInstallInfo\\InstallInfo\\0b57ac1e\\";

		#region Event Handlers
		/// <summary>
		/// This method will ensure that we can load the application reources
		/// in a Merge Dictionary in Design time as
		/// Designtime resources are isolated per assembly.
		/// </summary>
		public static void EnsureApplicationResources()
		{
			// <ResourceDictionary Source="/Components.UI.Styles;Component/Onyx/Brushes-Shared.xaml" />
			Application.Current.Resources.MergedDictionaries.Add(
				Application.LoadComponent(
				new System.Uri(
				@"/Components.UI.Styles;Component/Onyx/Brushes-Shared.xaml",
				System.UriKind.Relative))
				as ResourceDictionary
				);

			// <ResourceDictionary Source="/Components.UI.Styles;Component/Onyx/Defaults-Shared.xaml" />
			Application.Current.Resources.MergedDictionaries.Add(
				Application.LoadComponent(
				new System.Uri(
				@"/Components.UI.Styles;Component/Onyx/Defaults-Shared.xaml",
				System.UriKind.Relative))
				as ResourceDictionary
				);

			// <ResourceDictionary Source="/Components.UI.Styles;Component/Onyx/Defaults-3play.xaml" />
			Application.Current.Resources.MergedDictionaries.Add(
				Application.LoadComponent(
				new System.Uri(
				@"/Components.UI.Styles;Component/Onyx/Defaults-3play.xaml",
				System.UriKind.Relative))
				as ResourceDictionary
				);

			// <ResourceDictionary Source="/Components.UI.Styles;Component/Onyx/Buttons-Shared.xaml" />
			Application.Current.Resources.MergedDictionaries.Add(
				Application.LoadComponent(
				new System.Uri(
				@"/Components.UI.Styles;Component/Onyx/Buttons-Shared.xaml",
				System.UriKind.Relative))
				as ResourceDictionary
				);

			// <ResourceDictionary Source="/Components.UI.Styles;Component/Onyx/Buttons-3play.xaml" />
			Application.Current.Resources.MergedDictionaries.Add(
				Application.LoadComponent(
				new System.Uri(
				@"/Components.UI.Styles;Component/Onyx/Buttons-3play.xaml",
				System.UriKind.Relative))
				as ResourceDictionary
				);

			// <ResourceDictionary Source="/Components.UI.Styles;Component/Onyx/Tabs-Shared.xaml" />
			Application.Current.Resources.MergedDictionaries.Add(
				Application.LoadComponent(
				new System.Uri(
				@"/Components.UI.Styles;Component/Onyx/Tabs-Shared.xaml",
				System.UriKind.Relative))
				as ResourceDictionary
				);

			// <ResourceDictionary Source="/Components.UI.Styles;Component/Onyx/Textboxes-Shared.xaml" />
			Application.Current.Resources.MergedDictionaries.Add(
				Application.LoadComponent(
				new System.Uri(
				@"/Components.UI.Styles;Component/Onyx/Textboxes-Shared.xaml",
				System.UriKind.Relative))
				as ResourceDictionary
				);

			// <ResourceDictionary Source="/Components.UI.Styles;Component/Onyx/AnalogSwitcherButtons-Shared.xaml" />
			Application.Current.Resources.MergedDictionaries.Add(
				Application.LoadComponent(
				new System.Uri(
				@"/Components.UI.Styles;Component/Onyx/AnalogSwitcherButtons-Shared.xaml",
				System.UriKind.Relative))
				as ResourceDictionary
				);

			// <ResourceDictionary Source="/Components.UI.Styles;component/Onyx/AudioMixers-Shared.xaml" />
			Application.Current.Resources.MergedDictionaries.Add(
				Application.LoadComponent(
				new System.Uri(
				@"/Components.UI.Styles;component/Onyx/AudioMixers-Shared.xaml",
				System.UriKind.Relative))
				as ResourceDictionary
				);

			// <ResourceDictionary Source="/Components.UI.Styles;component/Onyx/Ddrs-Shared.xaml" />
			Application.Current.Resources.MergedDictionaries.Add(
				Application.LoadComponent(
				new System.Uri(
				@"/Components.UI.Styles;component/Onyx/Ddrs-Shared.xaml",
				System.UriKind.Relative))
				as ResourceDictionary
				);

			// <ResourceDictionary Source="/Components.UI.Styles;component/Onyx/ScrollBars-Shared.xaml" />
			Application.Current.Resources.MergedDictionaries.Add(
				Application.LoadComponent(
				new System.Uri(
				@"/Components.UI.Styles;component/Onyx/ScrollBars-Shared.xaml",
				System.UriKind.Relative))
				as ResourceDictionary
				);

			// <ResourceDictionary Source="/Components.UI.Styles;component/Onyx/Sliders-Shared.xaml" />
			Application.Current.Resources.MergedDictionaries.Add(
				Application.LoadComponent(
				new System.Uri(
				@"/Components.UI.Styles;component/Onyx/Sliders-Shared.xaml",
				System.UriKind.Relative))
				as ResourceDictionary
				);

			// <ResourceDictionary Source="/Components.UI.Styles;component/Onyx/Menus-Shared.xaml" />
			Application.Current.Resources.MergedDictionaries.Add(
				Application.LoadComponent(
				new System.Uri(
				@"/Components.UI.Styles;component/Onyx/Menus-Shared.xaml",
				System.UriKind.Relative))
				as ResourceDictionary);

			// <ResourceDictionary Source="/Components.UI.Styles;component/Onyx/Misc-Shared.xaml" />
			Application.Current.Resources.MergedDictionaries.Add(
				Application.LoadComponent(
				new System.Uri(
				@"/Components.UI.Styles;component/Onyx/Misc-Shared.xaml",
				System.UriKind.Relative))
				as ResourceDictionary);

			// <ResourceDictionary Source="/Components.UI.Styles;component/Onyx/Misc-3play.xaml" />
			Application.Current.Resources.MergedDictionaries.Add(
				Application.LoadComponent(
				new System.Uri(
				@"/Components.UI.Styles;component/Onyx/Misc-3play.xaml",
				System.UriKind.Relative))
				as ResourceDictionary);

			// <ResourceDictionary Source="/Components.UI.Styles;component/Onyx/TimeCode-Shared.xaml" />
			Application.Current.Resources.MergedDictionaries.Add(
				Application.LoadComponent(
				new System.Uri(
				@"/Components.UI.Styles;component/Onyx/TimeCode-Shared.xaml",
				System.UriKind.Relative))
				as ResourceDictionary);
		}

		/// <summary>
		/// Low-level keyboard hook callback. For each key event it reads the native struct, tracks
		/// whether Ctrl is held in the static control_pressed field, and returns 1 to swallow the
		/// Apps key, both Windows keys, Alt+Tab and Ctrl+Esc. Every other event is passed down the
		/// hook chain.
		/// </summary>
		public static int kbd_hook_fn(int nCode, System.IntPtr wParam, System.IntPtr lParam)
		{
			// Under the low-level keyboard hook contract, lParam points to this struct.
			KBDLLHOOKSTRUCT s = (KBDLLHOOKSTRUCT)
			Marshal.PtrToStructure(lParam, typeof(KBDLLHOOKSTRUCT));
			// A negative nCode means the hook must pass the event on without processing it.
			if (nCode >= 0)
			{
				// The SYS variants are included because keys pressed while Alt is held arrive as
				// WM_SYSKEYDOWN.
				if (wParam.ToInt32() == WM_KEYDOWN || wParam.ToInt32() == WM_SYSKEYDOWN)
				{
					if (s.vkCode == VK_LCONTROL || s.vkCode == VK_RCONTROL)
					{
						// Each key arrives as a separate event, so Ctrl state must be remembered
						// across calls. Example: Ctrl down sets the flag, a following Esc down is
						// swallowed, and after Ctrl up the same Esc would pass.
						control_pressed = true;
					}
					// Alt is read from the LLKHF_ALTDOWN bit in flags rather than from tracked Alt
					// presses.
					if (s.vkCode == VK_APPS ||
						s.vkCode == VK_LWIN ||
						s.vkCode == VK_RWIN ||
						(s.vkCode == VK_TAB && (s.flags & LLKHF_ALTDOWN) != 0) ||
						(s.vkCode == VK_ESCAPE && control_pressed))
					{
						// A nonzero return keeps the keystroke from reaching later hooks and the
						// target window.
						return 1;
					}
				}
				else
					if (wParam.ToInt32() == WM_KEYUP || wParam.ToInt32() == WM_SYSKEYUP)
				{
					if (s.vkCode == VK_LCONTROL || s.vkCode == VK_RCONTROL)
					{
						control_pressed = false;
					}
				}
			}
			// Forwards every event that was not swallowed.
			return CallNextHookEx(kbd_hook, nCode, wParam, lParam);
		}

		/// <summary>
		/// Field order and types must match the native low-level keyboard struct, because
		/// PtrToStructure copies it field by field.
		/// </summary>
		public struct KBDLLHOOKSTRUCT
		{
			public uint vkCode;
			public uint scanCode;
			public uint flags;
			public uint time;
			public IntPtr dwExtraInfo;
		}

		/// <summary>
		/// Has the shape EnumWindows expects: it shows the owned popups of each window when lParam
		/// is zero and hides them otherwise, and returns true so enumeration continues.
		/// </summary>
		private bool enum_proc(IntPtr hWnd, System.IntPtr lParam)
		{
			ShowOwnedPopups(hWnd, lParam.ToInt32() == 0);
			return true;
		}

		protected void App_Exit(object sender, ExitEventArgs e)
		{

		}

		protected void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
		{
			e.Handled = true; // prevent app from closing.
		}

		protected void App_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{

		}
		#endregion Event Handlers

		#region Private Methods

		// Allow this application to be its only instance
		private bool CheckSingletonProcess()
		{
			// The event name is the executable's file name without extension, so copies launched
			// under different file names do not see each other.
			string app_id = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
			// The returned handle stays open for the life of the process, which keeps the named
			// event in existence for later launches to find.
			CreateEvent(IntPtr.Zero, true, false, app_id);
			// CreateEvent still succeeds when the name exists; only the last-error code, available
			// because the import sets SetLastError, reveals that another instance created it.
			if (Marshal.GetLastWin32Error() == ERROR_ALREADY_EXISTS)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Set in Main when the product name in the XML matches either of two names checked there.
		/// When true, Main picks the alternate splash image, the first subscription check is
		/// skipped and the subscription is treated as valid.
		/// </summary>
		private static bool m_VerdiOrVectar { get; set; }

		private void InitBuildNumber()
		{
			// figure out the build number. The currently installed magni-SDI version numbering system doesn't allow us to update the minor version number
			// (first string).
			// therefore, we're going to package the date in which this was built into the revision number by initializing a date to 1/1/2000 (instead of the lame 1/1/1600
			// .net date time uses) and adding the build number which is number of days since 1/1/2000 and the revision number which is half the number of seconds since midnight,
			// which allows us to get to the second accuracy. we're going to package the build number information into the application property "build_number"

			Version version = Assembly.GetExecutingAssembly().GetName().Version;
			// Build counts days and Revision counts two-second steps. Example: Revision 18000 adds
			// 36000 seconds, so the hour reads 10.
			this.BuildDate = new DateTime(2000, 1, 1).AddDays(version.Build).AddSeconds(version.Revision*2);
			string date_string;
			string year = this.BuildDate.Year.ToString();
			// Builds yyMMdd.HH: the last two digits of the year, then month and day padded to two
			// digits, a dot and the hour. Minutes and seconds are dropped, so builds within the
			// same hour share a string.
			date_string = year.Substring(year.Length-2)
					+ String.Format("{0:d2}{1:d2}.{2:d2}", this.BuildDate.Month, this.BuildDate.Day, this.BuildDate.Hour);

			// Other code reads the value back from Application.Properties under this key.
			Application.Current.Properties["build_number"] = date_string;
		}

		/// <summary>
		/// Returns the "product" value of the machine-wide key. It returns an empty string when the
		/// key is missing or any exception occurs, and null when the value is absent or not a
		/// string, because of the `as` cast.
		/// </summary>
		private static string GetProductNameFromRegistry()
		{
			string productname = string.Empty;

			try
			{
				RegistryKey build_registry_hive = Registry.LocalMachine.OpenSubKey(@"Software\ZennoNia\Version\");
				if (build_registry_hive != null)
				{
					productname = build_registry_hive.GetValue("product") as string;
				}
			}
			catch
			{
				return productname;
			}

			return productname;
		}

		/// <summary>
		/// Tries command-line argument 0 and then argument 1 as a product XML file; the first one
		/// that exists, has an extension containing "xml" and parses is used. The root may be a
		/// &lt;products&gt; wrapper or the &lt;product&gt; element itself. The method returns
		/// version/user_interface@palette or version/product@name, or null when the file or any
		/// link in that path is missing. Each call rereads the file.
		/// </summary>
		private static string GetPaletteOrProductNameFromXML(bool getPalette)
		{
			
			string[] command_line_args = Environment.GetCommandLineArgs();
			XElement product_definition = null;

			// Command-line arg 0 is always the .exe path
			// Command-line arg 1 can be a path to the productdefininition.xml from hypercamd
			if (command_line_args.Count() > 0)
			{
				string path = command_line_args[0];
				// The extension test is a lowercase substring match, so ".XML" passes.
				if (File.Exists(path) && Path.GetExtension(path).ToLower().Contains("xml"))
				{
					try
					{
						product_definition = XElement.Load(path);
					}
					catch
					{
						// A parse failure leaves product_definition null, which lets argument 1 be
						// tried next.
						product_definition = null;
					}

				}
			}

			// Argument 1 is consulted only when argument 0 produced no document.
			if (product_definition == null && command_line_args.Count() > 1)
			{
				string path = command_line_args[1];
				if (File.Exists(path) && Path.GetExtension(path).ToLower().Contains("xml"))
				{
					try
					{
						product_definition = XElement.Load(path);
					}
					catch
					{
						product_definition = null;
					}

				}
			}

			// Check for a configuration 
			if (product_definition != null)
			{
				XElement product_element = product_definition;
				// For a <products> root only the first <product> child is used; if there is none,
				// product_element is null and the method returns null.
				if (string.Compare(product_definition.Name.LocalName, "products") == 0)
				{
					product_element = product_definition.Element("product");
				}

				if (getPalette)
				{
					// product definitions will contain a user_interface element to know what palette to load
					if (product_element != null && 
					    product_element.Element("version") != null && 
						product_element.Element("version").Element("user_interface") != null &&
					    product_element.Element("version").Element("user_interface").Attribute("palette") != null)
					{
						return product_element.Element("version").Element("user_interface").Attribute("palette").Value;
					}
				}
				else
				{
					if (product_element != null &&
						product_element.Element("version") != null &&
						product_element.Element("version").Element("product") != null &&
						product_element.Element("version").Element("product").Attribute("name") != null)
					{
						return product_element.Element("version").Element("product").Attribute("name").Value;
					}
				}
			}

			// Also reached when the elements exist but the requested attribute does not.
			return null;
		}

		/// <summary>
		/// Runs when Run raises Startup. Every branch that rejects startup closes the splash
		/// windows, calls Shutdown and returns before the main window is shown.
		/// </summary>
		private static void Application_Startup(object sender, StartupEventArgs e)
		{
			m_PaletteName = GetPaletteOrProductNameFromXML(true);
			if (!string.IsNullOrEmpty(m_PaletteName))
			{
				
				// This relies on EnsureApplicationResources having added Brushes-Shared first. The
				// replacement is appended last, where a merged dictionary takes precedence for
				// duplicate keys. A palette name without a matching folder makes LoadComponent
				// throw.
				ResourceDictionary defaultBrushes = Current.Resources.MergedDictionaries[0];
				Current.Resources.MergedDictionaries.Remove(defaultBrushes);
				Current.Resources.MergedDictionaries.Add(
					Application.LoadComponent(
					new System.Uri(
					string.Format(
					@"/Components.UI.Styles;Component/{0}/Brushes-Shared.xaml",
					m_PaletteName),
					System.UriKind.Relative))
					as ResourceDictionary
					);
			}
			m_ProductConfig = ProductConfigRetriever.GetProductConfig(ProductType.VirtualSetEditor);

			var registrationObject = new RegistrationDialogModel(ProductCategory.VirtualSetEditor, true);
			Registration.InitRegistrationObject(ProductCategory.VirtualSetEditor);
			// Valid only when registered and the registered product type is this editor.
			bool subscription_valid = registrationObject.RegistrationObject.IsRegistered() && registrationObject.RegistrationObject.ProductType() == ProductType.VirtualSetEditor;
			// The online check runs only for a registered copy and is skipped when the flag set in
			// Main is true.
			if (subscription_valid && !m_VerdiOrVectar)
			{
				// Lock out immediately if the subscription was canceled
				ZennoNiaLrsError lrserror = 0;
				string lrs_message_string = string.Empty;
				int lrs_days_until_next_checkin = 0;
				try
				{

					// An empty serial is replaced by a fixed placeholder so the call always
					// receives one. GetDaysLeft returns days until the next check-in and reports
					// its error code and message through the ref arguments.
					lrs_days_until_next_checkin = ZennoNiaSubscriptionCheck.GetDaysLeft(string.IsNullOrEmpty(registrationObject.RegistrationObject.SerialNumber()) ? "DEADBEEF" : registrationObject.RegistrationObject.SerialNumber(), registrationObject.RegistrationObject.HardwareId(), ref lrserror, ref lrs_message_string);
					if (lrserror == ZennoNiaLrsError.SubscriptionCanceled)
					{
						// Removing the registration makes the recheck below see an unregistered
						// copy, so the registration dialog follows.
						registrationObject.RegistrationObject.NukeRegistration();
					}
					else if (lrserror == ZennoNiaLrsError.ServerConnectionStatus)
					{
						// Set regexpiration to zero before local calculation
						registrationObject.RegistrationObject.SetRegistrationTimeout(0);
					}
					else
					{
						// The timeout is only ever raised: it is set when the server's day count
						// is positive and exceeds local hours/24, using integer division. Example:
						// with 2400 hours left (100 days), 100 server days changes nothing and 120
						// sets 120.
						if (lrs_days_until_next_checkin > 0 && lrs_days_until_next_checkin > registrationObject.RegistrationObject.TimeLimitedHoursLeft() / 24)
						{
							registrationObject.RegistrationObject.SetRegistrationTimeout(lrs_days_until_next_checkin);
						}
						// At 15 days or fewer the message says the subscription has run out. From
						// 16 to 45 days it shows days minus 15, so 30 days left reads as 15.
						// Example: 383 hours is 15 days by integer division.
						if (registrationObject.RegistrationObject.TimeLimitedHoursLeft() / 24 <= 15)
						{
							OpenMsgBox("Please Renew", @"Your subscription has run out. Please renew your subscription at https://store.zennonia.com/");
						}
						else if (registrationObject.RegistrationObject.TimeLimitedHoursLeft() / 24 <= 45)
						{
							OpenMsgBox("Please Renew",string.Format(@"Your subscription only has {0} days left. Please renew your subscription at https://store.zennonia.com/",
																	registrationObject.RegistrationObject.TimeLimitedHoursLeft() / 24 - 15));
						}
					}
				}
				catch (Exception)
				{
					// do nothing
				}
			}

			// Recomputed because the block above may have removed the registration or changed its
			// state.
			subscription_valid = registrationObject.RegistrationObject.IsRegistered() && registrationObject.RegistrationObject.ProductType() == ProductType.VirtualSetEditor;
			if (m_VerdiOrVectar)
			{
				subscription_valid = true;
			}

			// Splash windows are created only after the registration checks, so any message boxes
			// above appear before them.
			ms_splashWindows = new List<TricasterSplashWindow>();

			foreach (System.Windows.Forms.Screen a_screen in System.Windows.Forms.Screen.AllScreens)
			{
				// Open the splash screen
				TricasterSplashWindow splashScreen = new TricasterSplashWindow(!a_screen.Primary);
				// Non-primary screens get a constructor argument of true.
				TricasterSplashWindow.EnableSplashScreen(splashScreen, a_screen);
				ms_splashWindows.Add(splashScreen);
			}

			//check gpu and driver versions
			String message = Device.IsDeviceSupported();
			if (!String.IsNullOrEmpty(message))
			{
				OKDialog OKDialog = new OKDialog();
				OKDialog.Dialog_Title.Content = LocalizedString.GetStringResource("UnsupportedVideoCard");
				OKDialog.Dialog_Message.Text = message;

				OKDialog.WindowStartupLocation = WindowStartupLocation.Manual;
				DisplayMode mode = DisplayManager.PrimaryDisplay.CurrentDisplayMode;
				// The dialog is centered on the primary display by hand. Example: Left 0, Width
				// 1920 and a dialog width of 400 give Left 760.
				OKDialog.Left = mode.Left + mode.Width / 2 - OKDialog.Width / 2;
				OKDialog.Top = mode.Top + mode.Height / 2 - OKDialog.Height / 2;

				OKDialog.ShowDialog();

				if (ms_splashWindows != null)
				{
					foreach (TricasterSplashWindow tsw in ms_splashWindows)
					{
						tsw.Close();
					}
				}
				ms_splashWindows.Clear();
				Application.Current.Shutdown();
				return;
			}

			// Open the eula
			var eula = new EULA(EulaType.PreText, "VirtualSetEditor", false);
			eula.SetMaskEnabled(false);
			// Short-circuit evaluation shows the dialog only when the EULA was not already
			// accepted. ShowDialog returns bool?, so closing without a result counts as declining.
			bool eula_accepted = eula.IsEULAAccepted() || eula.ShowDialog() == true;
			eula.Close();
			if (!eula_accepted)
			{
				if (ms_splashWindows != null)
				{
					foreach (TricasterSplashWindow tsw in ms_splashWindows)
					{
						tsw.Close();
					}
				}
				ms_splashWindows.Clear();
				Application.Current.Shutdown();
				return;
			}
			// Stays true unless a registration dialog outside development returns a non-true
			// result.
			bool dialogStatus = true;

			//if we are in development we do not want to open up the Registration Dialog
			if (((App)Application.Current).IsWithinDevelopment)
			{
				if (!subscription_valid)
				{
					// In development the dialog result is ignored and startup continues.
					DialogModel.OpenDialog(registrationObject);
				}
			}
			//if the app has been registered, then we don't need to prompt the user to register it.
			//so we'll allow it to stay open
			else
			{
				// Outside development, an invalid subscription opens the registration dialog, and
				// any result other than true cancels startup.
				if (!((App)Application.Current).IsWithinDevelopment && !subscription_valid)
				{
					if (!subscription_valid)
					{
						dialogStatus = DialogModel.OpenDialog(registrationObject).DialogResult == true;
					}
				}
				else if (!subscription_valid)
				{
					dialogStatus = DialogModel.OpenDialog(registrationObject).DialogResult == true;
				}
			}
			if (!dialogStatus)
			{
				if (ms_splashWindows != null)
				{
					foreach (TricasterSplashWindow tsw in ms_splashWindows)
					{
						tsw.Close();
					}
				}
				ms_splashWindows.Clear();
				Application.Current.Shutdown();
				return;
			}
			// The second online check only extends the timeout; it does not act on the error code.
			// The wait cursor is reset after the try/catch, so an exception cannot leave it set.
			if (registrationObject.RegistrationObject.IsRegistered() || m_VerdiOrVectar)
			{
				Mouse.OverrideCursor = Cursors.Wait;
				try
				{
					registrationObject.RegistrationObject.RegistrationCode();
					registrationObject.RegistrationObject.TimeLimitedHoursLeft();

					ZennoNiaLrsError lrserror = 0;
					string lrs_message_string = string.Empty;
					int lrs_days_until_next_checkin = ZennoNiaSubscriptionCheck.GetDaysLeft(string.IsNullOrEmpty(registrationObject.RegistrationObject.SerialNumber()) ? "DEADBEEF" : registrationObject.RegistrationObject.SerialNumber(), registrationObject.RegistrationObject.HardwareId(), ref lrserror, ref lrs_message_string);
					if (lrs_days_until_next_checkin > 0 && lrs_days_until_next_checkin > registrationObject.RegistrationObject.TimeLimitedHoursLeft() / 24)
					{
						registrationObject.RegistrationObject.SetRegistrationTimeout(lrs_days_until_next_checkin);
					}
				}
				catch
				{
					// nothing
				}
				Mouse.OverrideCursor = null;
			}
			else
			{
				// An unregistered copy gets this notice but still starts.
				OKDialog OKDialog = new OKDialog();
				OKDialog.Dialog_Title.Content = LocalizedString.GetStringResource("VseNotRegistered");
				OKDialog.Dialog_Message.Text = LocalizedString.GetStringResource("UntilRegisteredCommaExportWillBeDisabledPeriod");
				OKDialog.ShowDialog();
			}

			//Show a renew dialog if the subscription is about to run out
			if (registrationObject.RegistrationObject.IsTimeLimitedSystem() && 
				registrationObject.RegistrationObject.TimeLimitedHoursLeft() < 1200 && registrationObject.RegistrationObject.TimeLimitedHoursLeft() > 0)
			{
				SubscriptionRunningOutDialogModel model = new SubscriptionRunningOutDialogModel(registrationObject.RegistrationObject.TimeLimitedHoursLeft() / 24);
				model.Serial = registrationObject.RegistrationObject.SerialNumber();
				model.ProductId = m_ProductConfig == null ? "" : m_ProductConfig.ProductID;
				DialogModel.OpenDialog(model);
			}

			// Show main window
			((App)Application.Current).MainWindow.Show();

			// Splash windows close only after the main window has been shown.
			if (ms_splashWindows != null)
			{
				foreach (TricasterSplashWindow tsw in ms_splashWindows)
				{
					tsw.Close();
				}
			}
			ms_splashWindows.Clear();
		}

		/// <summary>
		/// Shows the full exception text and keeps the application running.
		/// </summary>
		private void AppDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			MessageBox.Show(e.Exception.ToString());
			e.Handled = true;
		}

		#endregion Private Methods

		#region Public Methods

		/// <summary>
		/// WPF requires the UI thread to be single-threaded apartment.
		/// </summary>
		[STAThread]
		public static void Main()
		{
			string product_name = GetPaletteOrProductNameFromXML(false);
			if (!string.IsNullOrEmpty(product_name))
			{
				// Case-insensitive match. Otherwise the flag keeps its default of false, which the
				// else branch also sets when no name is found.
				if (string.Equals(product_name, "Vectar", StringComparison.OrdinalIgnoreCase) ||
				   string.Equals(product_name, "Verdi", StringComparison.OrdinalIgnoreCase))
				{
					m_VerdiOrVectar = true;
				}
				
			}
			else
			{
				m_VerdiOrVectar = false;
			}
			System.Windows.SplashScreen splash = new System.Windows.SplashScreen(
				 m_VerdiOrVectar ? "Images/SplashScreen_VSE_Viz.png" : "Images/SplashScreen_VSE.png");
			// The splash is shown without auto-close and then fades out over five seconds,
			// independent of startup progress.
			splash.Show(false);
			splash.Close(TimeSpan.FromMilliseconds(5000));

			// The constructor may set ms_AbortingStartup, which is read immediately afterwards.
			App App = new App();

			if (!ms_AbortingStartup)
			{
				// The handler must be attached before Run, because Run raises Startup. The main
				// window is created here but stays hidden until Application_Startup shows it; its
				// palette argument comes from a second read of the XML.
				App.Startup += new StartupEventHandler(Application_Startup);
				MainWindow MainWindow = new MainWindow(GetPaletteOrProductNameFromXML(true));
				App.MainWindow = MainWindow;
				App.Run();
				// Called after Run returns, once the dispatcher loop has ended.
				App.Shutdown();
			}
		}

		/// <summary>
		/// Swaps the argument order, because MessageBox.Show takes the text first and the caption
		/// second.
		/// </summary>
		private static void OpenMsgBox(string title, string message)
		{
			MessageBox.Show(message, title);
		}

		#endregion Public Methods

		#region Unmanaged Functions

		[DllImport("User32.dll")]
		private static extern IntPtr SetForegroundWindow(IntPtr hWnd);

		[DllImport("User32.dll")]
		private static extern IntPtr ShowWindow(IntPtr hWnd, int nCmdShow);
		/// <summary>
		/// ShowWindow command values for hiding and normal showing; the constructor passes 3
		/// directly instead.
		/// </summary>
		private const int show_window_hide = 0;
		private const int show_window_show = 5;

		/// <summary>
		/// SetLastError = true is what lets CheckSingletonProcess read ERROR_ALREADY_EXISTS through
		/// GetLastWin32Error.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern IntPtr CreateEvent(IntPtr lpSecurityAttributes, bool isManualReset, bool initialState, string name);

		[DllImport("User32.dll")]
		private static extern IntPtr FindWindow(string ClassName, string WindowName);

		[DllImport("User32.dll")]
		private static extern bool EnableWindow(IntPtr hWnd, bool bEnable);

		[DllImport("User32.dll")]
		private static extern bool UpdateWindow(IntPtr hWnd);

		[DllImport("User32.dll")]
		private static extern IntPtr GetParent(IntPtr hWnd);

		[DllImport("User32.dll")]
		private static extern IntPtr GetShellWindow();

		[DllImport("User32.dll")]
		private static extern bool ShowOwnedPopups(IntPtr hWnd, bool fShow);

		[DllImport("User32.dll")]
		private static extern IntPtr GetDesktopWindow();

		[DllImport("User32.dll")]
		private static extern IntPtr GetWindow(IntPtr hWnd, uint nCmd);

		/// <summary>
		/// Takes the callback as a raw pointer, so a delegate such as enum_proc_delegate must be
		/// marshaled to a function pointer and kept alive for the call.
		/// </summary>
		[DllImport("User32.dll")]
		private static extern bool EnumWindows(IntPtr lpEnumFunc,
		IntPtr lParam);
		const int GW_HWNDNEXT = 2;

		/// <summary>
		/// Matches the signature of enum_proc.
		/// </summary>
		public delegate bool enum_proc_delegate(IntPtr hWnd, IntPtr lParam);

		/// <summary>
		/// Modifier flags in the form RegisterHotKey expects.
		/// </summary>
		const int MOD_ALT = 0x0001;
		const int MOD_CONTROL = 0x0002;
		const int MOD_SHIFT = 0x0004;
		const int MOD_WIN = 0x0008;

		const int VK_TAB = 0x09;
		const int VK_DELETE = 0x2E;
		const int VK_ESCAPE = 0x1B;
		const int VK_LCONTROL = 0xA2;
		const int VK_RCONTROL = 0xA3;

		const int VK_LALT = 0xA4;
		const int VK_RALT = 0xA5;

		const int VK_LWIN = 0x5B;
		const int VK_RWIN = 0x5C;
		const int VK_APPS = 0x5D;

		[DllImport("user32.dll")]
		static extern bool RegisterHotKey(IntPtr hWnd, int id, uint modifiers, uint vk);
		[DllImport("user32.dll")]
		static extern bool UnregisterHotKey(IntPtr hWnd, int id);
		[DllImport("user32.dll")]
		static extern int SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, int threadId);
		[DllImport("user32.dll")]
		static extern bool UnhookWindowsHookEx(int idHook);
		[DllImport("user32.dll")]
		static extern int CallNextHookEx(int idHook, int nCode, IntPtr wParam, IntPtr lParam);
		[DllImport("kernel32.dll")]
		static extern uint GetLastError();
		[DllImport("user32.dll")]
		static extern uint SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
		const int WM_KEYDOWN = 0x0100;
		const int WM_KEYUP = 0x0101;
		const int WM_SYSKEYDOWN = 0x0104;
		const int WM_SYSKEYUP = 0x0105;
		const int WM_KILLFOCUS = 8;
		/// <summary>
		/// Hook id for the low-level keyboard hook whose callback shape kbd_hook_fn follows.
		/// </summary>
		const int WH_KEYBOARD_LL = 13;
		/// <summary>
		/// Hook handle passed on by kbd_hook_fn to CallNextHookEx.
		/// </summary>
		static int kbd_hook;
		/// <summary>
		/// Bit in KBDLLHOOKSTRUCT.flags that is set while Alt is held.
		/// </summary>
		const int LLKHF_ALTDOWN = 0x00000020;
		/// <summary>
		/// Shared across hook calls because each key press and release arrives separately.
		/// </summary>
		static bool control_pressed = false;
		/// <summary>
		/// Callback signature matching kbd_hook_fn, for passing it to SetWindowsHookEx.
		/// </summary>
		public delegate int HookProc(int nCode, IntPtr wParam, IntPtr lParam);
		#endregion
	}
}
