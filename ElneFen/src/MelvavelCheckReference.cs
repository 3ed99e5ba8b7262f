/*
 * Parses an encrypted zip reference archive into a list of colour patch items plus per-device
 * correction blocks, and scores measured Lab values against them. The file constructor uses
 * ReadReferenceFile to extract one text entry chosen by device type. It then reads a version
 * header, a date and a serial number, followed by item lines up to the first line containing
 * "Corrections"; every later item line belongs to the most recent correction block. AddLabValue
 * assigns each measurement to the nearest item, MeasurementComplete reports when every item has a
 * value, and Quality folds the item ratings into "+", "0" or "-". ContainsReferenceFile is a
 * static check that callers use before constructing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.IO.Compression;
using System.IO;
using System.Globalization;
using Zalterix.ColorLibrary;




namespace ElneFen
{
	/// <summary>
	/// This is the holder and handler for the MelvavelCheck data.
	/// </summary>
	[Serializable()]
    public class MelvavelCheckReference
    {
        private DateTime m_referenceDateTime;                                                               // Date and time of the MelvavelCheck reference file
        private string m_serialNumber;                                                                      // Serial number of the MelvavelCheck
        private double m_temperature = 22.5;                                                                // Temperature on which the MelvavelCheck was calibrated on (value is within the MelvavelCheck.txt file)                                                       
        /// <summary>
        /// Keys are header lines exactly as read, without trimming; each list holds the item lines
        /// that follow the header up to the next header.
        /// </summary>
        private Dictionary<string, List<MelvavelCheckReferenceItem>> m_deviceCorrections = new Dictionary<string, List<MelvavelCheckReferenceItem>>();
                                                                                                            // Contents of device X (SD, SD2, SDR2 etc.) within the MelvavelCheck.txt (across the different refercen files) stored as MelvavelCheckerferce item.
        private ArrayList m_items = new ArrayList();                                                        // The "default values" for the MelvavelCheck.

		/// <summary>
		/// Constructor
		/// </summary>
        public MelvavelCheckReference()
        {
            
        }
		/// <summary>
		/// This constructor will parse a ref tile and create the items for holding the different values.
		/// </summary>
		/// <param name="fileName">Path to the ref file.</param>
		/// <param name="deviceType">The device type as entered in the device dialogue (defined within the SD.ini).</param>
        public MelvavelCheckReference(string fileName, string deviceType = null)
        {
            // Only IOException is caught; other failures, such as a date line DateTime.Parse
            // cannot read, leave the constructor with an exception.
            try
            {
                bool readingCorrections = false;
                string nextCorrectionsHeader = "";
                m_items.Clear();
                if (!File.Exists(fileName))
                {
                    // A missing file or a failed extraction leaves no items and Version 0, so
                    // callers treat it as a file without device corrections.
                    return;
                }
                string fileValues = "";
                if (!ReadReferenceFile(fileName, ref fileValues, deviceType))
                {
                    return;
                }
                // The extracted text is wrapped in a stream so it can be read line by line.
                byte[] byteArray = Encoding.UTF8.GetBytes(fileValues);
                MemoryStream stream = new MemoryStream(byteArray);

                StreamReader rdr = new StreamReader(stream);
                if (rdr == null)
                {
                    return;
                }
                if (rdr.Peek() >= 0)
                {
                    string header = rdr.ReadLine();
                    // Any header other than "VERSION 2.0" (case and surrounding spaces ignored)
                    // counts as version 1, but only "VERSION 1.0" and "VERSION 2.0" headers lead
                    // to the body being read.
                    Version = 1;
                    if(header.Trim().ToUpper() == "VERSION 2.0")
                    {
                        Version = 2;
                    }
                    if(header.Trim().ToUpper() == "VERSION 1.0" || header.Trim().ToUpper() == "VERSION 2.0")
                    {
                        if (rdr.Peek() >= 0)
                        {
                            string DateTimeString = rdr.ReadLine();
                            // The date is parsed with the current thread's culture.
                            m_referenceDateTime = DateTime.Parse(DateTimeString.Trim());
                        }
                        if (rdr.Peek() >= 0)
                        {
                            m_serialNumber = rdr.ReadLine().Trim();
                        }
                        while (rdr.Peek() >= 0)
                        {
                            string line = rdr.ReadLine();
                            // A line containing "Corrections" anywhere starts a new block; a
                            // repeated header makes Dictionary.Add throw ArgumentException.
                            if (line.Contains("Corrections"))
                            {
                                nextCorrectionsHeader = line;
                                m_deviceCorrections.Add(nextCorrectionsHeader, new List<MelvavelCheckReferenceItem>());
                                readingCorrections = true;
                            }
                            else if (line != "")
                            {
                                MelvavelCheckReferenceItem item = new MelvavelCheckReferenceItem(line.Trim());
                                // After the first header every further item goes into a correction
                                // block, so all base items must come before any header; only
                                // exactly empty lines are skipped.
                                if (readingCorrections)
                                {
                                    m_deviceCorrections[nextCorrectionsHeader].Add(item);
                                }
                                else
                                {
                                    m_items.Add(item);
                                }
                            }

                        }
                    }

                }
                // The reader is closed only when parsing finishes normally.
                rdr.Close();

            }
            catch (IOException )
            {
                
                
            }
        }

        /// <summary>
        /// Treats every non-empty line as an item, with no header, date or serial, so Version stays
        /// 0.
        /// </summary>
        public MelvavelCheckReference(string[] lines)
        {
            
            foreach(string line in lines)
            {
                if (line.Length > 0)
                {
                        MelvavelCheckReferenceItem item = new MelvavelCheckReferenceItem(line);
                        m_items.Add(item);
                }
            }
            
        }
        public bool SkipUVPatch { get; set; }

        #region Public properties
        public DateTime ReferenceDateTime
        {
            get
               
            {
                return m_referenceDateTime;
            }
            set
            {
                m_referenceDateTime = value;
            }
            
        }
        public DateTime CheckDate { get; set; } 
        
        public string SerialNumber
        {
            get
            {
                return m_serialNumber;
            }
        }

        public double Temperature
        {
            get
            {
                return m_temperature;
            }
            set
            {
                // Only base items receive the temperature; items in correction blocks keep their
                // own.
                m_temperature = value;
                foreach(MelvavelCheckReferenceItem item in m_items)
                {
                    item.Temperature = m_temperature;
                }
            }
        }
        public Dictionary<string,List<MelvavelCheckReferenceItem>> DeviceCorrections
        {
            get
            {
                return m_deviceCorrections;
            }
        }

        public ArrayList Items
        {
            get 
            {
                return m_items;
            }
        }

        public int Version { get; private set; }

        public string Quality
        {
            get 
            {
                // Example with 8 items: five "0" and three "+" give 5/8 = 0.625, and 0.624 rounds
                // to 0, giving "+". Six "0" give 0.75, and 0.749 rounds to 1, giving "0".
                bool minusFound = false;
                double deltaESum = 0;

                for(int index=0; index<m_items.Count;index++)
                {
                    MelvavelCheckReferenceItem item = (MelvavelCheckReferenceItem)m_items[index];
                    // A skipped UV patch is left out of the sum but still counted in the divisor.
                    if(item.ColorName =="UV_White" && SkipUVPatch==true)
                    {
                        continue;
                    }
                    // Items without a measured value or a reference add nothing, yet they still
                    // count in the divisor.
                    if (item.LabValue != null && item.LabReference != null)
                    {
                        switch(item.Quality)
                        {
                            case "-":
                                minusFound = true;
                                deltaESum += 2.0;
                                break;
                            case "0":
                                deltaESum += 1.0;
                                break;
                            case "+":
                                break;
                        }
                    }
                }

                if(m_items.Count>0)
                {
                    deltaESum /= m_items.Count;

                    int overallDeltaE = 0;
                    if (minusFound==true)
                    {
                        // Any single "-" item makes the overall result "-".
                        return "-";
                    }

                    // Subtracting 0.001 makes a mean of exactly 0.5 round to 0 instead of
                    // depending on the rounding mode.
                    overallDeltaE = (int)Math.Round( deltaESum - 0.001);
                    switch (overallDeltaE)
                    {
                        case 1:
                            return "0";
                        case 2:
                            return "-";
                        default:
                            return "+";
                    }
                }

                // An empty item list counts as failed.
                return "-";
            }

        }
        #endregion


        #region Private Functions

        /// <summary>
        /// SJ and SJ2 read MelvavelCheck3.txt, SDR and SDR2 read MelvavelCheck2.txt, and every
        /// other device type, including null, reads MelvavelCheck.txt.
        /// </summary>
        private bool ReadReferenceFile(string zipFileName, ref string fileValues, string deviceType = null)
        {
            CDUnZipNET unzip = new CDUnZipNET();
            unzip.ZIPFile = zipFileName;
            if(deviceType=="SJ" || deviceType=="SJ2")
            {
                unzip.Filespec = "MelvavelCheck3.txt";
            }
            else if(deviceType=="SDR" || deviceType=="SDR2")
            {
                unzip.Filespec = "MelvavelCheck2.txt";
            }
            else
            {
                unzip.Filespec = "MelvavelCheck.txt";
            }
            unzip.UnZIPStringSize = 1000;
            unzip.UnZIPStringSizeH = 0;
            unzip.UnZIPStringOffset = 0;
            unzip.UnZIPStringOffsetH = 0;
            unzip.DecryptFlag = true;
            unzip.DecryptCode = "REFERENCE_FILE_PASSWORD";
            // Each ActionDZ assignment runs one step and sets ErrorCode, which is checked before
            // the next step runs.
            unzip.ActionDZ = CDUnZipNET.DUZACTION.DUZAC_SetDecryptPassword;

            if (unzip.ErrorCode != CDUnZipNET.DUZERROR.DUZE_OK) return false;
            unzip.ActionDZ = CDUnZipNET.DUZACTION.DUZAC_UnZipOpen;
            if (unzip.ErrorCode != CDUnZipNET.DUZERROR.DUZE_OK) return false;
            // The starting size of 1000 is replaced by zi_oSize, read after the open step, before
            // the text is extracted.
            unzip.UnZIPStringSize = unzip.zi_oSize;
            unzip.ActionDZ = CDUnZipNET.DUZACTION.DUZAC_UnZipString;
            if (unzip.ErrorCode != CDUnZipNET.DUZERROR.DUZE_OK) return false;
            fileValues = unzip.UnZIPString;
            return true;

        }
		#endregion

		/// <summary>
		/// This function will take in a measured Lab value, convert it into an item and then return the name of that item.
		/// 
		/// Attention: If more than one value lies within the DeltaE range you get back the name of the closest item.
		/// </summary>
		/// <param name="labValue"></param>
        public string AddLabValue(Lab labValue)
        {
            // Items more than 10 away never match. The strict comparison keeps the earlier item on
            // a tie: distances 3.2, 1.5 and 1.5 select the second item.
            double DeltaE = 10;
            int itemID = -1;
            for(int i=0;i<m_items.Count;i++)
            {
                MelvavelCheckReferenceItem item = (MelvavelCheckReferenceItem)m_items[i];

                double newDeltaE = labValue.DeltaE(item.LabReference);
                if( newDeltaE < DeltaE)
                {
                    DeltaE = newDeltaE;
                    itemID = i;
                }

            }
            if(itemID>=0)
            {
                MelvavelCheckReferenceItem item = (MelvavelCheckReferenceItem)m_items[itemID];

                // Storing a clone keeps later changes to the caller's Lab out of the item, and a
                // second match for the same item overwrites its earlier value.
                item.LabValue = (Lab)labValue.Clone();    

                return item.ColorName;
            }
            else
            {
                return "Failed";
            }          
        }

		/// <summary>
		/// This function here returns true if all values within the SC are read by using the mesaurement function or false if at least one value is still missing.
		/// </summary>
        public bool MeasurementComplete
        {
            get 
            {
                // An empty item list counts as complete.
                foreach (MelvavelCheckReferenceItem item in m_items)
                {
                    if (item.LabValue == null)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public static bool ContainsReferenceFile(string zipFileName)
        {
            // Counts matches for MelvavelCheck3.txt whatever the device type, so an archive
            // without that entry reports false.
            CDUnZipNET unzip = new CDUnZipNET();
            unzip.ZIPFile = zipFileName;
            unzip.Filespec = "MelvavelCheck3.txt";
            unzip.UnZIPStringSize = 1000;
            unzip.UnZIPStringSizeH = 0;
            unzip.UnZIPStringOffset = 0;
            unzip.UnZIPStringOffsetH = 0;
            unzip.DecryptFlag = true;
            unzip.DecryptCode = "REFERENCE_FILE_PASSWORD";
            unzip.ActionDZ = CDUnZipNET.DUZACTION.DUZAC_Count;
            if (unzip.ErrorCode != CDUnZipNET.DUZERROR.DUZE_OK) return false;

            return unzip.ReturnCount>0;

        }

		/// <summary>
		/// This function will provide a string with all items and calculated color diffrences.
		/// </summary>
        public override string ToString()
        {
            // The check date is written with en-US formatting whatever the current culture is;
            // this class never sets CheckDate itself.
            string returnString = CheckDate.ToString(new CultureInfo("en-US"))+ Environment.NewLine;
            returnString = returnString + "SC SerialNumber:" + m_serialNumber + Environment.NewLine;
            returnString = returnString + "Temperature:" + m_temperature.ToString() + Environment.NewLine;

            foreach (MelvavelCheckReferenceItem item in m_items)
            {
                returnString = returnString + "Color" + item.ColorName + Environment.NewLine;
                returnString = returnString + "Delta" + item.DeltaE.ToString("F2") + Environment.NewLine;
                if(SkipUVPatch && item.ColorName == "UV_White")
                {
                    returnString = returnString + "Result+" + Environment.NewLine;
                }
                else
                {
                    returnString = returnString + "Result" + item.Quality + Environment.NewLine;
                }
            }
            returnString = returnString + "Overall Result" + Quality + Environment.NewLine;
            return returnString;
        }

    }
}
