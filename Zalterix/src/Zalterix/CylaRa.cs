/*
 * Wraps the SDDongle library in a static facade for reading and writing secure dongles. It also
 * tracks how many secure dongles are present and what type of dongle is in use. DonglesConnected
 * refreshes that count and type and starts a ten-second timer. The timer re-counts the dongles and
 * raises SecureDongleUnplugged when the count drops. Most read methods call DonglesConnected
 * first, so the stored state is current. Write, update-file and password methods forward straight
 * to SDDongle.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Collections.Specialized;
using System.Security.AccessControl;
using System.Windows.Forms;
using System.Timers;
using Securedongle;

namespace Zalterix
{
    public static class CylaRa
    {

        static ListDictionary m_QueryTable;
        static ListDictionary m_CellTable;
        static ListDictionary m_VersionTable;
        static ListDictionary m_DecrementTable;
        /// <summary>
        /// eSecure only while the last DonglesConnected call found at least one dongle and
        /// clearDongleCounts has not run since. IsMelvavelConnectDongle and AdjustDongleTime check
        /// it.
        /// </summary>
        static CylaRa.DongleType m_DongleType;
        static ushort m_noSecureDongles;

        /// <summary>
        /// Started by DonglesConnected and not stopped anywhere in this class, so polling continues
        /// even after the count falls to zero.
        /// </summary>
        static System.Timers.Timer m_unplugTimer;
        public enum DongleType { eNone, eSuperPro, eSecure };

        /// <summary>
        /// Raised from the timer's Elapsed handler with a null sender. No SynchronizingObject is
        /// set, so handlers run on a thread-pool thread and must marshal to the UI thread before
        /// touching Windows Forms controls.
        /// </summary>
        public static event EventHandler SecureDongleUnplugged;

        public static CylaRa.DongleType CurrentDongleType
        {
            get { return m_DongleType; }
        }


        static CylaRa()
        {
            m_QueryTable = new ListDictionary();

            m_CellTable = new ListDictionary();
            m_VersionTable = new ListDictionary();
            m_DecrementTable = new ListDictionary();
            m_DongleType = DongleType.eNone;
            m_noSecureDongles = 0;

            m_unplugTimer = new System.Timers.Timer();

            m_unplugTimer.Elapsed += new ElapsedEventHandler(unplugTimer_Elapsed);
            // 10000 milliseconds, so the dongles are re-counted every 10 seconds once the timer
            // has started.
            m_unplugTimer.Interval = 10000;
        }

        /// <summary>
        /// Compares the fresh count with the stored count and raises the event only on a drop. For
        /// example, a stored 2 and a current 1 raise the event once. A rise, such as 1 to 2, is
        /// stored silently, so the next drop is measured from the new count.
        /// </summary>
        static void unplugTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            ushort noDongles = SDDongle.SecureDonglesConnected();
            if (m_noSecureDongles > noDongles)
            {
                m_noSecureDongles = noDongles;
                if (SecureDongleUnplugged != null)
                    SecureDongleUnplugged(null, new EventArgs());
            }
            m_noSecureDongles = noDongles;
        }

        public static bool SDPasswordSet
        {
            get
            {
                return SDDongle.PassWordSet;
            }
        }


         


        /// <summary>
        /// Resets only the stored state, not the timer. While the count is 0, the next tick cannot
        /// see a drop and raises no unplug event. IsMelvavelConnectDongle and AdjustDongleTime then
        /// return false until DonglesConnected runs again.
        /// </summary>
        public static void clearDongleCounts()
        {
            m_noSecureDongles = 0;
            m_DongleType = DongleType.eNone;
        }

         public static ushort DonglesConnected()
         {
             // The count is stored first, so it serves as the baseline the timer compares against.
             m_noSecureDongles = SDDongle.SecureDonglesConnected();
             if (m_noSecureDongles > 0)
             {
                 m_DongleType = DongleType.eSecure;
                 // Calling Start on a timer that is already running leaves it running, so repeated
                 // calls do not stack timers.
                 m_unplugTimer.Start();
             }
             else
                m_DongleType = DongleType.eNone;
             return m_noSecureDongles;
         }

         public static ushort SecureDonglesConnected()
         {
             return SDDongle.SecureDonglesConnected();
         }

         /// <summary>
         /// donglePosition is 1-based: position 1 reads index 0. A position of 0 gives index -1.
         /// </summary>
         public static UInt32 DongleID(ushort donglePosition)
        {
            DonglesConnected();
            return SDDongle.SDHWIDs[donglePosition - 1];
        }

         public static void setAdvancedPasswords(ushort password1, ushort password2)
         {
             SDDongle.setAdvancedPasswords(password1, password2);
         }

         public static bool writeExPressoStep(uint hwID, List<bool> steps)
         {
             return SDDongle.WriteExPressoStep(hwID, steps);
         }


        /// <summary>
        /// Returns true at the first dongle whose check passes, and false when no dongles are
        /// listed. Each inner call runs DonglesConnected again.
        /// </summary>
        public static bool CheckApplication(string ApplicationName)
        {
            DonglesConnected();
            foreach (uint dongleID in SDDongle.SDHWIDs)
                if (CheckApplication(ApplicationName, dongleID))
                    return true;
            return false;
        }

        public static bool WriteModule(uint hwID, int moduleNo, bool isChecked)
        {
            return SDDongle.WriteModule(hwID, moduleNo, isChecked);
        }

        public static bool writeExPressoOptions(uint dongleID, int opts)
        {
            return SDDongle.WriteExPressoOptions(dongleID, opts);
        }

        public static bool CheckApplication(string ApplicationName, uint DongleID)
        {
            DonglesConnected();
            return SDDongle.CheckApplication(ApplicationName, DongleID); ;
        }


         


        public static bool WriteUserID(uint hwID, int idValue)
        {
            return SDDongle.WriteUserID(hwID, idValue);
        }


         public static bool WriteExpirationDate(uint dongleID, int timeModule, DateTime expDate)
         {
             return SDDongle.WriteExpirationDate(dongleID, timeModule, expDate);
         }

         public static bool IsMelvavelConnectDongle(uint dongleID)
         {
             if (m_DongleType != DongleType.eSecure)
                 return false;
             return SDDongle.IsMelvavelConnectDongle(dongleID);
         }

        


        /// <summary>
        /// The result depends only on the name: "ExPressoNew" gives true and any other name gives
        /// false. The refresh is its only side effect.
        /// </summary>
        static bool CheckCurrentDongleApplication(string ApplicationName)
        {
            DonglesConnected();
            if (ApplicationName == "ExPresso")
                return false;
            if (ApplicationName == "ExPressoNew")
                return true; 
            return false;
        }

        

        public static bool AddUpdateExPressoOptions(int opts)
        {
            return SDDongle.AddUpdateExPressoOptions(opts);
        }

        public static bool AddUpdateExPressoFunctionAndOptions(int opts)
        {
            return SDDongle.AddUpdateExPressoFunctionAndOptions(opts);
        }

         


        public static bool GenerateUpdateFile(uint dongleID, ref byte[] buffer)
        {
            return SDDongle.GenerateUpdateFile(dongleID, ref buffer);
        }
        

        

        public static bool AddUpdateMelvavelConnectFunction()
        {
            return SDDongle.AddUpdateMelvavelConnectFunction();
        }

        public static bool AddUpdateContentModules(Dictionary<int, KeyValuePair<int, bool>> modulesDict)
        {
            return SDDongle.AddUpdateContentModules(modulesDict);
        }


        public static bool PrepareUpdateFileHeader(uint dongleID, uint hid, DateTime expirationDate)
        {
            return SDDongle.PrepareUpdateFileHeader(dongleID, hid, expirationDate);
        }

        public static double ApplicationVersion(string ApplicationName)
        {
            DonglesConnected();
            // Always reads the first listed hardware ID.
            return ApplicationVersion(ApplicationName, SDDongle.SDHWIDs[0]);
        }

        public static bool AddUpdateExpirationDate(DateTime expDate)
        {
            return SDDongle.AddUpdateExpirationDate(expDate);
        }

        public static bool AddUpdateServiceFunctionality(bool master)
        {
            // The master flag chooses between two fixed user ID values.
            if (master)
                return SDDongle.AddUpdateUserID(9585768);
            return SDDongle.AddUpdateUserID(9585776);
        }


        public static bool UpdateDongle(UInt32 dongleID, string updateFileName)
        {
            return SDDongle.UpdateDongle(dongleID, updateFileName);
        }
        public static double ApplicationVersion(string ApplicationName, uint DongleID)
        {
            DonglesConnected();
            
            // Only the first 3 bytes of this buffer are filled and read.
            byte[] UZData = new byte[1000];
            SDDongle.readUZData(0, 3, DongleID, ref UZData);
            // The three bytes are read as a decimal text number in hundredths. For example, "125"
            // parses to 125 and returns 1.25. Text that is not a number returns 0.
            string versionStr = Encoding.UTF8.GetString(UZData, 0, 3);
            int version = 0;
            if (int.TryParse(versionStr, out version))
                return version / 100.0;
            return 0;    
           
        }

        public static List<bool> EnabledModules(UInt32 DongleID)
        {
            // One entry per module number from 0 to 63, so list index i is module i. The expiry
            // text filled in by isModuleValid is discarded.
            List<bool> modules = new List<bool>();
            string expDate = "";
            for (ushort i = 0; i < 64; i++)
                if (SDDongle.isModuleValid(i, DongleID, ref expDate))
                    modules.Add(true);
                else
                    modules.Add(false);
            
            return modules;
        }

        public static UInt16 ApplicationUserData(string ApplicationName, ushort cellAddress)
        {
            DonglesConnected();
            // Always uses the first listed hardware ID.
            return ApplicationUserData(ApplicationName, SDDongle.SDHWIDs[0], cellAddress); ;
        }


        public static UInt16 ApplicationUserData(string ApplicationName, UInt32 DongleID, ushort cellAddress)
        {
            DonglesConnected();
            // Any name other than "ExPressoNew" returns 0 without reading the dongle.
            if (ApplicationName != "ExPressoNew")
                return 0;
            byte[] UZData = new byte[1000];
            SDDongle.readUZData(8, 2, DongleID, ref UZData);
            // The two bytes read from offset 8 are combined big-endian. For example, bytes 0x01
            // and 0x2C give 256 + 44 = 300.
            UInt16 userData = (UInt16)(UZData[1] + (UZData[0] << 8));
            return userData;
        }

        



        /// <summary>
        /// Clear all features of a hardware id
        /// </summary>
        public static bool clearDongle(uint hwID)
        {
            bool res;
            // The three steps run in order and stop at the first failure. Steps that already
            // succeeded are not undone, so a false result can leave the dongle partly cleared.
            res = SDDongle.clearUZData(hwID);
            if (!res)
                return false;
            List<bool> newValues = new List<bool>();
            // 64 entries, matching the module count used by EnabledModules.
            for(int i = 0; i < 64; i++)
                newValues.Add(false);
            res = SDDongle.WriteExPressoStep(hwID, newValues);
            if (!res)
                return false;
            res = SDDongle.WriteUserID(hwID, 0);
            return res;

        }

        public static bool writeExpressoUZD(uint hwID)
        {
            return SDDongle.WriteExPressoUZD(hwID);
        }

        public static bool writeMelvavelConnectUZD(uint hwID)
        {
            return SDDongle.WriteMelvavelConnectUZD(hwID);
        }



        public static Object CheckExpirationDate(uint dongleID, string module)
        {
            return SDDongle.CheckExpirationDate(dongleID, module); ;
        }
        public static Object CheckExpirationDate(string module)
        {
           return SDDongle.CheckExpirationDate(module); 
        }

        public static bool AdjustDongleTime(uint dongleID, DateTime newTime)
        {
            // Returns false unless the last DonglesConnected call found a secure dongle.
            if(CurrentDongleType != DongleType.eSecure)
                return false;
            return SDDongle.AdjustDongleTime(dongleID, newTime);
        }

        

        

        public static uint UserID(uint module)
         {
             // The buffer is passed to SDDongle, but only the returned value reaches the caller.
             byte[] buffer = new byte[1000];
             return SDDongle.UserID(module, ref buffer);
         }



    }
}
