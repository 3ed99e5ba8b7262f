/*
 * Watches every logical drive once per second for a reference archive, loads it into a
 * MelvavelCheckReference, and reports attach, detach and load errors through the AttachChanged and
 * ErrorOccured events. Callers then pass Lab measurements to AddMeasurement, which assigns each
 * one to the nearest reference patch, and read GetResult or GetResultOverallResultForSaving once
 * every patch has a value. The timer callback and the public members share m_scReference,
 * m_attached and m_errorText. Changing SelectedDevice or CustomReferenceFile drops the loaded
 * reference, so the next tick parses the file again. AddMeasurement, ClearMeasurements and
 * GetResultOverallResultForSaving use the loaded reference directly, so a file must be attached
 * before they are called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Timers;
using Zalterix.ColorLibrary;
using Zalterix.ColorMeasurement;


namespace ElneFen
{
    public class MelvavelCheckHandler: IDisposable
    {
		#region Member Values
		/// <summary>
		/// Ticks every 1000 ms on a thread-pool thread, so timerRefData_Elapsed can run while
		/// callers use the other members.
		/// </summary>
		private System.Timers.Timer m_timerRefData = new System.Timers.Timer(1000);
		/// <summary>
		/// Stays null until a tick finds a valid file; a device change, a custom file change or a
		/// detach resets it so that the next tick parses the file again.
		/// </summary>
		private MelvavelCheckReference m_scReference = null;
        /// <summary>
        /// Holds the attach state from the last tick; comparing it with the new scan limits events
        /// to real changes, and its reset to false makes a version 2 file get device corrections
        /// again.
        /// </summary>
        private bool m_attached = false;
        private string m_selectedDevice;
		/// <summary>
		/// An empty string means no error is pending.
		/// </summary>
		private string m_errorText = "";
        /// <summary>
        /// An empty string means the drive roots are scanned; any other value is checked in place
        /// of the per-drive path.
        /// </summary>
        private string m_customReferenceFile = "";
        #endregion

        public event AttachEventHandler AttachChanged;
        public event ErrorEventHandler ErrorOccured;
        
        public delegate void AttachEventHandler(bool attached);
        public delegate void ErrorEventHandler(string message);



		#region Constructor(s)
		public MelvavelCheckHandler()
        {
            m_timerRefData.Elapsed += new ElapsedEventHandler(timerRefData_Elapsed);
            // Polling starts as soon as the instance exists, so the first drive scan runs about
            // one second after construction.
            m_timerRefData.Start();
            Temperature = 22.5;
            SCVersion = 0;
            ReceivingMeasurements = false;
        }

        ~MelvavelCheckHandler()
        {
            m_timerRefData.Stop();
            m_timerRefData.Dispose();
		}
		#endregion

		#region Public Methods
		public string SelectedDevice
        {
            get { return m_selectedDevice; }
            set {
                // Assigning the same device again keeps the loaded reference and its measured
                // values.
                if(value!= m_selectedDevice)
                {
                    m_selectedDevice = value;
                    // The device type chooses the text entry and the correction block, so the
                    // reference must be parsed again for the new device.
                    m_scReference = null;
                    m_attached = false;
                } 
            }
        }

        public int SCVersion { get; private set; }
        public string SCSerialNo { get; private set; }

        public double Temperature { get; set; }

        public bool ReceivingMeasurements { get; set; }
        public bool AbsCalibrationPerformed { get; set; }

        /// <summary>
        /// Returns the reference's live list, so changes made through it affect later results; null
        /// while nothing is attached.
        /// </summary>
        public ArrayList ReferenceItems
        {
            get 
            {
                if(m_scReference==null)
                {
                    return null;
                }
                return m_scReference.Items;
            }
        }

        public string CustomReferenceFile
        {
            get
            {
                return m_customReferenceFile;
            }
            set
            {
                // m_selectedDevice muss bei Verwendung von Custom ref auch gesetzt werden
                m_customReferenceFile = value;
                m_scReference = null;
                AbsCalibrationPerformed = false;
                ReceivingMeasurements = false;
                m_attached = false;
                m_errorText = "";
                // The next tick, up to one second later, tries the new file.
                m_timerRefData.Start();
                // Waits in 1 ms steps until the tick stops the timer; with an empty value the loop
                // is skipped and drive scanning continues. Disabling the timer elsewhere also ends
                // the wait.
                while (m_timerRefData.Enabled == true && m_customReferenceFile != "")
                {
                    System.Threading.Tasks.Task.Delay(1).Wait();
                }
            }
        }


        public bool DataComplete
        {
            get {
                // False while nothing is attached; otherwise true only when every item holds a
                // measured value.
                if(m_scReference==null)
                {
                    return false;
                }
                return m_scReference.MeasurementComplete;
            }
        }

        public bool SkipUVPatch { get; set; }

        /// <summary>
        /// Pausing the timer stops both drive polling and custom file loading.
        /// </summary>
        public bool TimerEnabled
        {
            get
            {
                return m_timerRefData.Enabled;
            }
            set
            {
                m_timerRefData.Enabled = value;
            }
        }
        public void Dispose()
        {
            m_timerRefData.Stop();
            m_timerRefData.Dispose();
        }

        /// <summary>
        /// Checks the drive roots in the order the system returns them and stops at the first drive
        /// where the file exists. With a custom file, every pass of the loop checks the same path,
        /// so the first pass decides the result.
        /// </summary>
        private void timerRefData_Elapsed(object sender, ElapsedEventArgs e)
        {
            string[] discs = Environment.GetLogicalDrives();

            bool attached = false;


            foreach (string drive in discs)
            {
                FileInfo fileRef = new FileInfo(Path.Combine(drive, "MelvavelCheck_SD4.ref"));
                if(CustomReferenceFile != "")
                {
                    // If a custom file is presenet use it instead
                    fileRef = new FileInfo(CustomReferenceFile);
                }
                if(fileRef.Exists)
                {
                    // A file that exists but lacks the expected entry also ends the scan, with
                    // attached left false, so later drives are not checked.
                    if (MelvavelCheckReference.ContainsReferenceFile(fileRef.FullName))
                    {
                        attached = true;

                        // The file is parsed once per attachment; later ticks reuse the object and
                        // keep its measured values.
                        if (m_scReference == null)
                        {
                            m_scReference = new MelvavelCheckReference(fileRef.FullName, SelectedDevice);

                        }
                        // Pushes the current Temperature into every item on each tick, so a change
                        // takes effect within about one second.
                        m_scReference.Temperature = Temperature;
						SCVersion = m_scReference.Version;
						SCSerialNo = m_scReference.SerialNumber;
                        // m_attached is only updated further down, so with drive scanning the
                        // correction runs on the tick that first sees the file. A custom file
                        // stops the timer after one tick, which also limits it to a single run.
                        if (SCVersion == 2 && (m_attached != attached || CustomReferenceFile != "")) // first attachment or device changed --> correct
                        {
							// Correct references for device characteristics
							if (!correctReferencesForDevices(ref m_scReference))
                            {
								m_errorText = "References Format Error";
							}
                        }
						if(CustomReferenceFile != "" && m_errorText == "")
                        {
                            // Only a custom file that loaded without a correction error switches
                            // on ReceivingMeasurements.
                            ReceivingMeasurements = true;
                        }
                        break;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            // The events fire only when the attach state changes.
            if (m_attached != attached)
            {
                m_attached = attached;

                if (AttachChanged != null)
                {
                    AttachChanged(m_attached);
                }
                // Clearing the state on detach makes the next attachment start from a freshly
                // parsed file.
                if (!m_attached)
                {
					m_errorText = "";
					m_scReference = null;

					SCVersion = 0;
					AbsCalibrationPerformed = false;
                }

                // Correction errors are raised only on the tick that attaches, together with
                // AttachChanged.
                if (ErrorOccured != null && m_attached && m_errorText != "")
                {
                    ErrorOccured(m_errorText);
                }
            }

            // If a custom file is used we do not need any further reads. One that is missing or
            // holds no reference is an error. Stopping the timer lets the setter return.
            if (CustomReferenceFile != "")
            {
                if (!attached)
                {
                    // A custom path that is missing, or that lacks the expected entry, is reported
                    // here.
                    m_errorText = "Reference file not found";
                    if (ErrorOccured != null)
                    {
                        ErrorOccured(m_errorText);
                    }
                }
                // Stopping the timer releases the wait in the CustomReferenceFile setter, and
                // polling stays off until the timer is enabled again.
                m_timerRefData.Stop();
            }
        }
		/// <summary>
		/// Subtracts the per-colour device shift from both the temperature-adjusted and the norm
		/// reference.
		/// </summary>
		private bool correctReferencesForDevices(ref MelvavelCheckReference scReference)
		{

			var devicecorrections = new Dictionary<string, Lab>();
			List<MelvavelCheckReferenceItem> deviceCorrectionItems = null;
			// Correction blocks are keyed by the full header line as read from the file, so only a
			// line exactly equal to, for example, "SD2 Corrections" matches.
			switch (SelectedDevice)
			{
				case "SD2":
					scReference.DeviceCorrections.TryGetValue("SD2 Corrections", out deviceCorrectionItems);
					break;
                case "SD3":
					scReference.DeviceCorrections.TryGetValue("SD3 Corrections", out deviceCorrectionItems);
					break;
				case "SDR2":
					scReference.DeviceCorrections.TryGetValue("SDR2 Corrections", out deviceCorrectionItems);
					break;
				case "SDR":
					scReference.DeviceCorrections.TryGetValue("SDR Corrections", out deviceCorrectionItems);
					break;
				case "SJ2":
					scReference.DeviceCorrections.TryGetValue("SJ2 Corrections", out deviceCorrectionItems);
					break;
				case "SJ":
					scReference.DeviceCorrections.TryGetValue("SJ Corrections", out deviceCorrectionItems);
					break;
				default:
					// Any other device, including null, keeps the references unchanged and counts
					// as success.
					return true; // No device specific correction specified --> Nothing to do!
			}
			// A file without a block for the selected device cannot be corrected for it.
			if (deviceCorrectionItems == null)
			{
				return false;
			}
			foreach (var item in deviceCorrectionItems)
			{
				// Dictionary.Add throws ArgumentException if a colour name appears twice in the
				// block.
				devicecorrections.Add(item.ColorName, item.LabNormReference);
			}
			// Loop through all references and apply the device specific shift for each reference
			foreach (MelvavelCheckReferenceItem repUnit in scReference.Items)
			{
				// Items without an entry in the block keep their values.
				if(!devicecorrections.ContainsKey(repUnit.ColorName))
                {
					continue;
                }

				// SubtractDEVICE from Ref values to calibrate reference.

					repUnit.LabReference.L -= devicecorrections[repUnit.ColorName].L;
					// Example: a reference L of 50.0 with a correction L of 1.2 becomes 48.8; a
					// and b are shifted the same way.
					repUnit.LabReference.a -= devicecorrections[repUnit.ColorName].a;
					repUnit.LabReference.b -= devicecorrections[repUnit.ColorName].b;
				

				// SubtractDEVICE from Ref due to Temp norm values to calibrate reference.

					repUnit.LabNormReference.L -= devicecorrections[repUnit.ColorName].L;
					repUnit.LabNormReference.a -= devicecorrections[repUnit.ColorName].a;
					repUnit.LabNormReference.b -= devicecorrections[repUnit.ColorName].b;
				

			} // foreach

			// The shifts are applied before this check, so a false result leaves the items already
			// shifted; the block must hold exactly eight distinct colours.
			if (devicecorrections.Count != 8)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns either an error text or the result of AddLabValue, which is the matched colour
		/// name or "Failed".
		/// </summary>
		public string AddMeasurement(Measurement m)
        {
            if(AbsCalibrationPerformed==false)
            {
                return "Error: Absolute Calibration required";
            }
            // All five content keys must be present before the values below are cast.
            if (!m.GetContentList().Contains("Lab") ||
                 !m.GetContentList().Contains("Illuminant") ||
                 !m.GetContentList().Contains("Observer") ||
                 !m.GetContentList().Contains("WhiteReference") ||
                 !m.GetContentList().Contains("MeasurementCondition"))
            {
                return "Error: Incomplete Measurement data";
            }
            
            IlluminantType illum = (IlluminantType)(m.Values["Illuminant"]);
            ObserverType observ = (ObserverType)(m.Values["Observer"]);
            WhiteRefType whiteRef = (WhiteRefType)(m.Values["WhiteReference"]);
            MeasurementConditionType condition = (MeasurementConditionType)(m.Values["MeasurementCondition"]);

            // Only D50 illuminant, 2° observer, absolute white reference and M0 condition are
            // accepted.
            if(illum != IlluminantType.CIE_D50 || 
                observ != ObserverType.CIE_1931_2 || 
                whiteRef != WhiteRefType.Abs ||
                condition != MeasurementConditionType.M0)
            {
                return "Error: Invalid measurement parameters";
            }

            // Needs a loaded reference.
            return m_scReference.AddLabValue((Lab)m.Values["Lab"]);
            
        }

        /// <summary>
        /// Clears every measured value and requires a new absolute calibration before
        /// AddMeasurement accepts data again.
        /// </summary>
        public void ClearMeasurements()
        {
            foreach(MelvavelCheckReferenceItem item in m_scReference.Items)
            {
                item.LabValue = null;
            }
            AbsCalibrationPerformed = false;
        }
        public string GetResult()
        {
            if(m_scReference == null || m_scReference.MeasurementComplete == false)
            {
                return "Measurements incomplete";
            }
            
            // Copying the flag lets the reference's Quality ignore the UV patch as well.
            m_scReference.SkipUVPatch = SkipUVPatch;

            string txt = "";
            foreach (MelvavelCheckReferenceItem item in m_scReference.Items)
            {
                if(m_scReference.SkipUVPatch && item.ColorName == "UV_White")
                {
                    // A skipped UV_White patch always reads as "+", but its dE line is still
                    // written.
                    txt = txt + item.ColorName + ": +" + Environment.NewLine;
                }
                else
                {
                    txt = txt + item.ColorName + ": " + item.Quality + Environment.NewLine;
                }
                txt = txt + item.ColorName + " dE: " + item.DeltaE.ToString("F2") + Environment.NewLine;


            }
            txt = txt + "Overall: " + m_scReference.Quality;
            return txt;
        }

        /// <summary>
        /// Maps the overall quality to a code: "-" gives 1, "0" gives 2, and anything else gives 3.
        /// </summary>
        public int GetResultOverallResultForSaving()
        {
            int quality = -1;
            switch (m_scReference.Quality)
            {
                case "-":
                    quality = 1;
                    break;
                case "0":
                    quality = 2;
                    break;
                default:
                    quality = 3;
                    break;
            }
            return quality;
        }
        #endregion
    }
}
