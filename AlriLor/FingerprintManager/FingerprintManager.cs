/*
 * Coordinates every fingerprint reader instance registered with the peripheral base by pushing
 * timeout, power and callback settings to each reader and fanning StartScanning and StopScanning
 * out over them. Readers deliver images to internalOnFingerprintScanned. When ANSI or ISO
 * templates are enabled, it converts the image with the template engine, hands the templates to
 * the template callbacks, and then calls the caller's scan callback. The engine is created in
 * OnInitialize, so extraction and matching depend on that having run. A static helper maps finger
 * identifiers to display names.
 */
using AlriLor.FingerprintManager.Innovatrics;
using AlriLor.Peripherals;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlriLor.FingerprintManager
{
	public class FingerprintManager : PeripheralManagerBase, IFingerprintReader, AlriLor.Peripherals.IPeripheral, AlriLor.Peripherals.IConfigurable, IDisposable
	{  
		/// <summary>
		/// Cached settings let OnInitialize configure readers with values set before
		/// initialization; the setters also push each change to the existing readers.
		/// </summary>
		bool keepPowered = false;
		uint timeoutInSeconds = 30;
		/// <summary>
		/// The caller's scan callback is held here, and readers never receive it directly: they are
		/// given internalOnFingerprintScanned instead.
		/// </summary>
		Action<byte[], int, int> onFingerprintScanned;
		Action onTimeoutOrFail;
		Action<byte[]> onAnsiTemplate;
		Action<byte[]> onIsoTemplate;

		#region overrides
		/// <summary>
		/// The raw conversion is done once and shared by both formats. Each callback has its own
		/// try/catch, so a throwing template callback does not stop the other format or the image
		/// callback.
		/// </summary>
		void internalOnFingerprintScanned(byte[] image, int width, int height)
		{
			try
			{
				if (TemplateAnsi || TemplateIso)
				{
					//Extract Template

					bool createTemplate = false;


					//Convert IMage to RAW
					byte[] sourceImage = new byte[0];
					int rawWidth, rawHeight;
					DateTime extractionStart = DateTime.Now;
					// If the raw conversion returns any error, both template blocks are skipped,
					// but the image callback below still runs.
					createTemplate = (innovEngine.ImageGetRaw(image, out sourceImage, out rawWidth, out rawHeight) == Innovatrics.Innovatrics.consts.ErrorCodes.IENGINE_E_NOERROR);
					DateTime extractionEnd = DateTime.Now;
					//To time of converting ot raw image
					TimeSpan imgExtractionTime = extractionEnd - extractionStart;

					//Finger Print is converted to graysclale and ready convert to template
					if (createTemplate && TemplateAnsi && OnAnsiTemplate != null)
					{
						DateTime tempOpStart = DateTime.Now;
						byte[] theTemplate = new byte[0];
						Innovatrics.Innovatrics.consts.ErrorCodes res = innovEngine.ImageGetTemplate(Innovatrics.Innovatrics.consts.IENGINE_TEMPLATE_FORMAT.FORMAT_ANSI, sourceImage, rawWidth, rawHeight, out theTemplate);

						if (res == Innovatrics.Innovatrics.consts.ErrorCodes.IENGINE_E_NOERROR)
						{
							DateTime tempOpEnd = DateTime.Now;
							// The reported time includes the shared raw conversion, e.g. 20 ms
							// conversion plus 30 ms ANSI extraction gives 50 ms. It is updated
							// only on success, so a failure leaves the previous value.
							AnsiExtractionTime = ((tempOpEnd - tempOpStart) + imgExtractionTime);

							try
							{
								OnAnsiTemplate(theTemplate);
							}
							catch (Exception excp) { Exception(excp, "Callback exception onAnsiTemplate");}
						}
						else
						{
							Error("Cannot Generate ANSI template {0}", res);
						}
					}

					//Finger Print is converted to graysclale and ready convert to template
					if (createTemplate && TemplateIso && OnIsoTemplate != null)
					{
						DateTime tempOpStart = DateTime.Now;
						byte[] theTemplate = new byte[0];
						Innovatrics.Innovatrics.consts.ErrorCodes res = innovEngine.ImageGetTemplate(Innovatrics.Innovatrics.consts.IENGINE_TEMPLATE_FORMAT.FORMAT_ISO, sourceImage, rawWidth, rawHeight, out theTemplate);

						if (res == Innovatrics.Innovatrics.consts.ErrorCodes.IENGINE_E_NOERROR)
						{
							DateTime tempEnd = DateTime.Now;
							// Same timing rule as ANSI: ISO template time plus raw conversion
							// time.
							IsoExtractionTime = ((tempEnd - tempOpStart) + imgExtractionTime);

							try
							{
								OnIsoTemplate(theTemplate);
							}
							catch (Exception excp) { Exception(excp, "Callback exception onIsoTemplate"); }
						}
						else
						{
							Error("Cannot Generate ISO template {0}", res);
						}
					}


				}
				//Pass to external function
				if (onFingerprintScanned != null)
				{
					// The caller gets the original image and the reader's dimensions, not the raw
					// buffer produced for templates.
					try
					{
						onFingerprintScanned(image, width, height);
					}
					catch (Exception excp) { Exception(excp, "Callback exception onFingerprintScanned");}
				}

			}
			catch (Exception excp)
			{
				Exception(excp, "Error processing scanned fingerprint");
			}
		}

		/// <summary>
		/// Created in OnInitialize; every engine call in this class depends on that.
		/// </summary>
		Innovatrics.Innovatrics innovEngine;		
		#endregion

		#region overrides PeripheralManagerBase

		protected override IEnumerable<string> GetPeripheralCategories
		{
			get
			{
				yield return "FingerprintReader";
			}
		}

		protected override IEnumerable<Type> DecoderWorkerHelperTypes
		{
			get { yield return typeof(IFingerprintReaderDiscovery); }
		}

		protected override IEnumerable<Type> DecoderWorkerTypes
		{
			get { yield return typeof(IFingerprintReader); }
		}

		/// <summary>
		/// Engine initialization is only attempted when HardwareId succeeds, and its result is only
		/// logged. Readers are then wired with the cached settings.
		/// </summary>
		protected override void OnInitialize()
		{
			AnsiExtractionTime = new TimeSpan(0);
			IsoExtractionTime = new TimeSpan(0);

			innovEngine = new Innovatrics.Innovatrics();
			String hwid = "";
			if (innovEngine.HardwareId(out hwid))
			{
				Warn("Innovatrics HW Id : {0}, Init result {1}", hwid, innovEngine.InitEngine(false));
			}

			// Whatever HardwareId wrote to hwid is stored, even when it returned false.
			InnovatricsHardwareId = hwid;

			var instances = PeripheralInstances<IFingerprintReader>().ToList();
			foreach (var instance in instances)
			{
				instance.TimeoutInSeconds = timeoutInSeconds;
				instance.KeepPowered = keepPowered;
				// Readers get the internal handler so template extraction runs ahead of the
				// caller's callback; the timeout callback is passed through unchanged.
				instance.OnFingerprintScanned = internalOnFingerprintScanned;
				instance.OnTimeoutOrFail = onTimeoutOrFail;
			}
		}


		public string Information
		{
			get
			{
				var instances = PeripheralInstances<IFingerprintReader>().ToList();
				if (!instances.Any())
				{
					return "";
				}

				// Reader descriptions are joined with "|", e.g. "A|B". A separator is added only
				// after a non-empty prefix, so an empty first description followed by "B" yields
				// "B".
				return instances.ToList().Aggregate("", (slist, fpReader) => slist + (String.IsNullOrEmpty(slist) ? "" : "|") + fpReader.Information);


			}

		}

		public void Dispose()
		{
		}
		#endregion

		#region Configurable members

		public bool IsConfigurable
		{
			get { return false; }
		}

		public object ConfigClass
		{
			get;
			set;
		}

		public string ConfigDisplayName
		{
			get { return "Fingerprint Manager"; }
		}

		#endregion

		#region Singleton Members
		public static FingerprintManager Instance
		{
			get
			{
				return Instance<FingerprintManager>();
			}
		}
		#endregion
		/// <summary>
		/// Returns true if at least one reader started; with no readers it returns false.
		/// </summary>
		public bool StartScanning()
		{
			bool result = false;
			var instances = PeripheralInstances<IFingerprintReader>().ToList();
			foreach (var instance in instances)
			{
				if(instance.StartScanning())
					result = true;
			}
			return result;
		}

		/// <summary>
		/// Returns true whatever the readers do.
		/// </summary>
		public bool StopScanning()
		{
			var instances = PeripheralInstances<IFingerprintReader>().ToList();
			foreach (var instance in instances)
			{
				instance.StopScanning();
			}
			return true;
		}

		/// <summary>
		/// These flags alone do not trigger extraction; the matching OnAnsiTemplate or
		/// OnIsoTemplate callback must also be set.
		/// </summary>
		public bool TemplateAnsi
		{
			get;
			set;
		}
		public bool TemplateIso
		{
			get;
			set;
		}

		/// <summary>
		/// The score is the engine's value on success, -1 on an engine error code, and 0 if an
		/// exception is thrown. Success needs a score of at least 9500, so 9499 returns false.
		/// </summary>
		public bool TamplateMatchAnsi(byte[] template1, byte[] template2, int maxRotation, out int score)
		{
			score = 0;
			try
			{
				Innovatrics.Innovatrics.consts.ErrorCodes res = innovEngine.TemplateMatch(Innovatrics.Innovatrics.consts.IENGINE_TEMPLATE_FORMAT.FORMAT_ANSI, template1, template2, maxRotation, out score);
				if (res == Innovatrics.Innovatrics.consts.ErrorCodes.IENGINE_E_NOERROR)
				{
					return (score >= 9500);
				}
				else
				{
					score = -1;
					return false;
				}
			}
			catch(Exception excp)
			{
				score = 0;
				Exception(excp,"Cannot match temapltes");
			}
			return false;
		}
		
		/// <summary>
		/// Same result and score rules as the ANSI match, using the ISO format.
		/// </summary>
		public bool TamplateMatchIso(byte[] template1, byte[] template2, int maxRotation, out int score)
		{
			score = 0;
			try
			{
				Innovatrics.Innovatrics.consts.ErrorCodes res = innovEngine.TemplateMatch(Innovatrics.Innovatrics.consts.IENGINE_TEMPLATE_FORMAT.FORMAT_ISO, template1, template2, maxRotation, out score);
				if (res == Innovatrics.Innovatrics.consts.ErrorCodes.IENGINE_E_NOERROR)
				{
					return (score >= 9500);
				}
				else
				{
					score = -1;
					return false;
				}
			}
			catch (Exception excp)
			{
				score = 0;
				Exception(excp, "Cannot match temapltes");
			}
			return false;
		}


		/// <summary>
		/// Reads the engine flag; innovEngine must already exist, which it does only after
		/// OnInitialize.
		/// </summary>
		public bool TemaplteEngineStarted
		{
			get { return innovEngine.Initialized; }
		}

		#region IFingerprintReader members
		public uint TimeoutInSeconds { 
			get
			{
				return timeoutInSeconds;
			}
			set
			{
				timeoutInSeconds = value;
				var instances = PeripheralInstances<IFingerprintReader>().ToList();
				foreach (var instance in instances)
				{
					instance.TimeoutInSeconds = timeoutInSeconds;
				}
			}
		}
		public bool KeepPowered {
			get
			{
				return keepPowered;
			}
			set
			{
				keepPowered = value;
				var instances = PeripheralInstances<IFingerprintReader>().ToList();
				foreach (var instance in instances)
				{
					instance.KeepPowered = keepPowered;
				}
			}
		}
		/// <summary>
		/// The setter only stores the caller's callback and re-installs the internal handler on
		/// each reader, so template extraction keeps running ahead of it.
		/// </summary>
		public Action<byte[], int, int> OnFingerprintScanned {
			get
			{
				return onFingerprintScanned;
			}
			set
			{
				onFingerprintScanned = value;

				var instances = PeripheralInstances<IFingerprintReader>().ToList();
				foreach (var instance in instances)
				{
					instance.OnFingerprintScanned = internalOnFingerprintScanned;
				}
			}
		}
		/// <summary>
		/// Unlike the scan callback, this one is given to readers as is, with no wrapping by the
		/// manager.
		/// </summary>
		public Action OnTimeoutOrFail {
			get
			{
				return onTimeoutOrFail;
			}
			set
			{
				onTimeoutOrFail = value;
				var instances = PeripheralInstances<IFingerprintReader>().ToList();
				foreach (var instance in instances)
				{
					instance.OnTimeoutOrFail= onTimeoutOrFail;
				}

			}
		}

		
		/// <summary>
		/// Template callbacks are not pushed to readers; only internalOnFingerprintScanned reads
		/// them.
		/// </summary>
		public Action<byte[]> OnAnsiTemplate
		{
			get
			{
				return onAnsiTemplate;
			}
			set
			{
				onAnsiTemplate = value;
			}

		}
		public Action<byte[]> OnIsoTemplate
		{
			get
			{
				return onIsoTemplate;
			}
			set
			{
				onIsoTemplate = value;
			}
		}
		#endregion
		
		/// <summary>
		/// Reset to zero in OnInitialize and overwritten after each successful extraction of that
		/// format.
		/// </summary>
		public TimeSpan AnsiExtractionTime { get; set; }
		
		public TimeSpan IsoExtractionTime { get; set; }
		
		public string InnovatricsHardwareId { get; set; }
	}

	public static class FingerprintTemplateNames
	{

		/// <summary>
		/// Indexed by the integer value of EFingerTemplateFingerID, so the order must follow that
		/// enum.
		/// </summary>
		static string[] EFinger_ID_Names = { "Not Defined",
										   "Right Thumb",
										   "Right Index",
										   "Right Middle",
										   "Right Ring",
										   "Right Little",
										   "Left Thumb",
										   "Left Index",
										   "Left Middle",
										   "Left Ring",
										   "Left Little"  };

		/// <summary>
		/// Values at or beyond the table length fall back to "Not Defined".
		/// </summary>
		public static string Finger_Name(EFingerTemplateFingerID aFinger)
		{
			string s = "Not Defined";
			int index = (int)aFinger;
			if (index < EFinger_ID_Names.Length)
				s = EFinger_ID_Names[index];

			return s;
		}
	}
}
