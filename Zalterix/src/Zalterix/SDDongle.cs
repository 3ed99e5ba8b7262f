/*
 * Drives a hardware license dongle through SecuredongleControl.SecureDongle, where each operation
 * is a numbered call that takes a handle, a uint ID, a uint value, four ushort parameters and a
 * byte buffer, and can write results back through its ref arguments. Most per-dongle methods call
 * openDongle with the hardware ID, make one or more numbered calls, then call closeDongle, and
 * report failure as false plus a message in the shared ErrorStatus. SecureDonglesConnected fills
 * the cached ID list that CheckExpirationDate(string) walks, so it has to run first. The AddUpdate
 * methods build update data without opening a dongle. PrepareUpdateFileHeader, UpdateDongle and
 * GenerateUpdateFile handle the update file itself.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace Zalterix
{
    /// <summary>
    /// Static-only class, so callers on all threads share m_errorStatus, m_st and the cached ID
    /// list.
    /// </summary>
    public class SDDongle
    {
        /// <summary>
        /// Scratch SystemTime shared by two methods. CheckExpirationDate fills it from a 16-byte
        /// dongle buffer. WriteExpirationDate sets only year, month and day, so the other fields it
        /// sends keep whatever the last read left.
        /// </summary>
        private static SystemTime m_st;
        /// <summary>
        /// Holds the last failure message. It is null until the first failure and is overwritten,
        /// not cleared, by later calls. The exception is CheckExpirationDate, which passes it by
        /// ref to isModuleValid, and that resets it to "OK".
        /// </summary>
        private static string m_errorStatus;
        /// <summary>
        /// m_p1 and m_p2 are fixed values passed as p1 and p2 to open, close, enumeration and
        /// several numbered calls.
        /// </summary>
        private static ushort m_p1 = 14980;
        private static ushort m_p2 = 46660;
        /// <summary>
        /// m_p3 and m_p4 start at zero and change only through setAdvancedPasswords.
        /// </summary>
        private static ushort m_p3 = 0;
        private static ushort m_p4 = 0;
        /// <summary>
        /// RtlMoveMemory copies raw bytes. This overload copies a SystemTime into a byte array and
        /// is used with a size of 16 to put dates into the dongle buffer.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern void CopyMemory(Byte[] dest, ref SystemTime src, int size_t);

        /// <summary>
        /// Reverse direction: fills a SystemTime from the first bytes of a buffer returned by the
        /// dongle.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern void CopyMemory1(ref SystemTime dest, Byte[] src, int size_t);

        /// <summary>
        /// Takes a ref to one array element, so the 4 bytes of a uint land at that element's
        /// position in the machine's byte order. For example, ref buffer[8] fills bytes 8 to 11.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern void CopyMemory2(ref Byte dest, ref uint src, int size_t);

        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern void CopyMemory3(byte[] dest, ref uint src, int size_t);

        /// <summary>
        /// Get whether advanced passwords are set
        /// </summary>
        public static bool PassWordSet
        {
            get
            {
                // Both values must be nonzero; one set and one zero still counts as unset.
                if (m_p3 > 0 && m_p4 > 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Get dongle error status
        /// </summary>
        public static string ErrorStatus
        {
            get { return m_errorStatus; }
        }

        /// <summary>
        /// Cache of hardware IDs, written only by SecureDonglesConnected and empty until that runs.
        /// </summary>
        static List<uint> m_SDHWIDs = new List<uint>();
        /// <summary>
        /// Get HWIDs of all connected dongles
        /// </summary>
        public static List<uint> SDHWIDs
        {
            get
            {
                // Returns a copy, so callers cannot change the cache, and a later enumeration does
                // not alter a list a caller already holds.
                List<uint> retList = new List<uint>(m_SDHWIDs.ToArray());
                return retList;
            }
        }

        /// <summary>
        /// Get number of connected Dongles. Note: index of dongle 'handle' parameter is hardware ID
        /// </summary>
        public static ushort SecureDonglesConnected()
        {
            byte[] buffer = new byte[1000];

            ushort handle = 0;
            ushort p1 = 0;
            ushort p2 = 0;
            ushort p3 = 0;
            ushort p4 = 0;
            uint hwID = 0;
            uint retVal = 0;

            // Clearing first makes the cache reflect only this enumeration, even when it finds
            // nothing.
            m_SDHWIDs.Clear();
            p1 = m_p1;
            p2 = m_p2;
            p3 = m_p3;
            p4 = m_p4;

            Securedongle.SecuredongleControl sd = new Securedongle.SecuredongleControl();
            ushort NoOfDonglesConnected = 0;
            // Operation 1 puts the first dongle's hardware ID in hwID. The handle and the p values
            // are passed by ref, so anything the library writes back carries into the operation 2
            // calls below.
            ushort retValue = sd.SecureDongle(1, ref handle, ref hwID, ref retVal, ref p1, ref p2, ref p3, ref p4, buffer);

            if (retValue == (ushort)DongleError.OK)
            {
                m_SDHWIDs.Add(hwID);
                NoOfDonglesConnected++;
            }

            // Each OK result adds one ID. With three dongles, operation 1 and three operation 2
            // calls run, the last of them failing, and 3 is returned. If operation 1 fails, the
            // loop never runs and 0 is returned.
            while (retValue == (ushort)DongleError.OK)
            {
                retValue = sd.SecureDongle(2, ref handle, ref hwID, ref retVal, ref p1, ref p2, ref p3, ref p4, buffer);

                if (retValue == (ushort)DongleError.OK)
                {
                    m_SDHWIDs.Add(hwID);
                    NoOfDonglesConnected++;
                }
            }

            return NoOfDonglesConnected;
        }

        /// <summary>
        /// Opens the dongle and asks operation 12 about the module number in p1. The module counts
        /// as valid only when the call succeeds and p2 comes back as 1, the value WriteModule
        /// stores for a checked module. errorStatus stays "OK" when open and close worked but the
        /// module is off, which lets CheckExpirationDate tell "not set" apart from a real failure.
        /// </summary>
        public static bool isModuleValid(ushort moduleNo, uint hwID, ref string errorStatus)
        {
            errorStatus = "OK";
            byte[] buffer = new byte[1000];

            ushort handle = 0;
            ushort p1 = 0;
            ushort p2 = 0;
            ushort p3 = 0;
            ushort p4 = 0;
            uint UID = 0;
            uint retVal = 0;

            bool retBool = openDongle(hwID, ref handle);

            if (!retBool)
            {
                errorStatus = "Opening dongle failed";
                return false;
            }


            Securedongle.SecuredongleControl sd = new Securedongle.SecuredongleControl();
            p1 = m_p1;
            p2 = m_p2;
            p3 = m_p3;
            p4 = m_p4;
            // p1 is first loaded from m_p1 and then replaced by the module number; p2 to p4 still
            // carry the stored values into the call.
            p1 = moduleNo;
            UID = hwID;
            ushort retValue = sd.SecureDongle(12, ref handle, ref UID, ref retVal, ref p1, ref p2, ref p3, ref p4, buffer);

            bool isValid = true;

            if (retValue != (ushort)DongleError.OK)
            {
                isValid = false;
            }
            else
            {
                // The library writes the module's state back into p2 through the ref.
                if (p2 != 1)
                {
                    isValid = false;
                }
            }

            // Close runs on both outcomes. A close failure forces false even for a valid module
            // and replaces errorStatus.
            retBool = closeDongle(hwID);

            if (!retBool)
            {
                isValid = false;
                errorStatus = "Closing dongle failed";
            }

            return isValid;
        }

        /// <summary>
        /// "ExPresso" is always rejected, and "ExPressoNew" and "MelvavelConnect" are always
        /// accepted without touching a dongle. Any other name yields false unless it carries a
        /// numeric ExPressoStufe suffix.
        /// </summary>
        public static bool CheckApplication(string applicationName, uint dongleID)
        {
            if (applicationName == "ExPresso")
            {
                return false;
            }

            if (applicationName == "ExPressoNew" || applicationName == "MelvavelConnect")
            {
                return true;
            }

            if (applicationName.Contains("ExPressoStufe"))
            {
                ushort moduleNo = 0;
                // Step names count from 1 and modules from 0, so "ExPressoStufe3" leaves "3" and
                // checks module 2. Replace removes every occurrence, so any extra text stays and
                // fails the parse, for example "ExPressoStufe3a" leaves "3a". A suffix of 0 wraps
                // to module 65535 in the ushort cast.
                string name = applicationName.Replace("ExPressoStufe", "");

                if (ushort.TryParse(name, out moduleNo))
                {
                    string error = "";

                    if (isModuleValid((ushort)(moduleNo - 1), dongleID, ref error))
                        return true;
                    else
                       return false;
                }
                
            }
            return false;
        }

        /// <summary>
        /// Reads length bytes starting at offset in the user data zone into buffer through
        /// operation 5. p3 and p4 stay zero here, unlike the writes, which pass the stored values.
        /// Offset and length are cast to ushort, so values above 65535 wrap. ErrorStatus is set
        /// only for open or close failures; a failed read just returns false.
        /// </summary>
        public static bool readUZData(int offset, int length, uint hwID, ref byte[] buffer)
        {
            ushort handle = 0;
            ushort p1 = 0;
            ushort p2 = 0;
            ushort p3 = 0;
            ushort p4 = 0;
            uint UID = 0;
            uint retVal = 0;

            bool retBool = openDongle(hwID, ref handle);

            if (!retBool)
            {
                m_errorStatus = "Opening dongle failed";
                return false;
            }

            Securedongle.SecuredongleControl sd = new Securedongle.SecuredongleControl();
            p1 = (ushort)offset;
            p2 = (ushort)length;
            ushort retValue = sd.SecureDongle(5, ref handle, ref UID, ref retVal, ref p1, ref p2, ref p3, ref p4, buffer);

            bool success = true;

            if (retValue != (ushort)DongleError.OK)
            {
                success = false;
            }

            retBool = closeDongle(hwID);

            if (!retBool)
            {
                success = false;
                m_errorStatus = "Closing dongle failed";
            }

            return success;
        }

        /// <summary>
        /// Writes the first length bytes of buffer to the user data zone at offset through
        /// operation 6, passing m_p3 and m_p4. A failed write records its return code in
        /// ErrorStatus and still closes the dongle before returning false.
        /// </summary>
        static bool writeUZData(int offset, int length, uint hwID, ref byte[] buffer)
        {
            ushort handle = 0;
            ushort p1 = 0;
            ushort p2 = 0;
            ushort p3 = m_p3;
            ushort p4 = m_p4;
            uint UID = 0;
            uint retVal = 0;

            bool retBool = openDongle(hwID, ref handle);

            if (!retBool)
            {
                m_errorStatus = "Opening dongle failed";
                return false;
            }

            Securedongle.SecuredongleControl sd = new Securedongle.SecuredongleControl();
            p1 = (ushort)offset;
            p2 = (ushort)length;
            ushort retValue = sd.SecureDongle(6, ref handle, ref UID, ref retVal, ref p1, ref p2, ref p3, ref p4, buffer);

            bool success = true;

            if (retValue != (ushort)DongleError.OK)
            {
                m_errorStatus = "Writing user data zone failed (" + retValue.ToString() + ")";
                success = false;
            }

            retBool = closeDongle(hwID);

            if (!retBool)
            {
                success = false;
                m_errorStatus = "Closing dongle failed (" + retValue.ToString() + ")";
            }

            return success;
        }

        /// <summary>
        /// Same open, call and close pattern as writeUZData, but through operation 47 and with the
        /// shifted offset described below.
        /// </summary>
        static bool writeUZData2(int offset, int length, uint hwID, ref byte[] buffer)
        {
            ushort handle = 0;
            ushort p1 = 0;
            ushort p2 = 0;
            ushort p3 = m_p3;
            ushort p4 = m_p4;
            uint UID = 0;
            uint retVal = 0;

            bool retBool = openDongle(hwID, ref handle);

            if (!retBool)
            {
                m_errorStatus = "Opening dongle failed";
                return false;
            }
            // User data zone offsets handed to this write start 500 bytes further in, so offset 0
            // here lands at zone byte 500. IsMelvavelConnectDongle reads the same two bytes back
            // with readUZData(500, 2, ...).
            offset = offset + 500;

            Securedongle.SecuredongleControl sd = new Securedongle.SecuredongleControl();
            p1 = (ushort)offset;
            p2 = (ushort)length;
            ushort retValue = sd.SecureDongle(47, ref handle, ref UID, ref retVal, ref p1, ref p2, ref p3, ref p4, buffer);

            bool success = true;

            if (retValue != (ushort)DongleError.OK)
            {
                m_errorStatus = "Writing user data zone failed (" + retValue.ToString() + ")";
                success = false;
            }

            retBool = closeDongle(hwID);

            if (!retBool)
            {
                success = false;
                m_errorStatus = "Closing dongle failed (" + retValue.ToString() + ")";
            }

            return success;
        }



        /// <summary>
        /// Writes 1000 zero bytes from offset 0 through the unshifted write. This also covers zone
        /// bytes 500 and 501, where the "SC" marker sits, so IsMelvavelConnectDongle reports false
        /// afterwards.
        /// </summary>
        public static bool clearUZData(uint hwID)
        {
            byte[] buffer = new byte[1000];
            return writeUZData(0, 1000, hwID, ref buffer);
        }

        /// <summary>
        /// Writes the ASCII text "400" to zone bytes 0 to 2; AddUpdateExPressoFunctionAndOptions
        /// places the same three bytes at the start of its update buffer.
        /// </summary>
        internal static bool WriteExPressoUZD(uint hwID)
        {
            byte[] buffer = new byte[3] { (byte)'4', (byte)'0', (byte)'0' };
            return writeUZData(0, 3, hwID, ref buffer);
        }

        /// <summary>
        /// Goes through writeUZData2, so the "SC" bytes land at zone bytes 500 and 501, where
        /// IsMelvavelConnectDongle looks for them.
        /// </summary>
        internal static bool WriteMelvavelConnectUZD(uint hwID)
        {
            byte[] buffer = new byte[2] { (byte)'S', (byte)'C' };
            return writeUZData2(0, 2, hwID, ref buffer);
        }

        /// <summary>
        /// Writes each flag in steps to the module with the same index, so steps[0] sets module 0,
        /// the module checked for "ExPressoStufe1". It stops at the first WriteModule failure,
        /// whose message is already in ErrorStatus. A close failure is recorded, but the method
        /// still returns true.
        /// </summary>
        internal static bool WriteExPressoStep(uint hwID, List<bool> steps)
        {
            ushort handle = 0;
            ushort p1 = 0;
            ushort p2 = 0;
            ushort p3 = m_p3;
            ushort p4 = m_p4;
            uint UID = 0;
            uint retVal = 0;
            byte[] buffer = new byte[1024];

            bool retBool = openDongle(hwID, ref handle);

            if (!retBool)
            {
                m_errorStatus = "Opening dongle failed";
                return false;
            }

            Securedongle.SecuredongleControl sd = new Securedongle.SecuredongleControl();

            // Each WriteModule call opens the dongle again on its own.
            for (ushort i = 0; i < steps.Count; i++)
            {
                if (!WriteModule(hwID, i, steps[i]))
                {
                    return false;
                }
            }

            retBool = closeDongle(hwID);
            if (!retBool)
            {
                m_errorStatus = "Closing dongle failed";
            }
            return true;
        }

        /// <summary>
        /// Sets one module through operation 11, with the module number in p1 and 1 or 0 in p2 for
        /// checked or unchecked.
        /// </summary>
        internal static bool WriteModule(uint hwID, int moduleNo, bool isChecked)
        {
            ushort handle = 0;
            ushort p1 = 0;
            ushort p2 = 0;
            ushort p3 = m_p3;
            ushort p4 = m_p4;
            uint UID = 0;
            uint retVal = 0;
            byte[] buffer = new byte[1024];

            bool retBool = openDongle(hwID, ref handle);

            if (!retBool)
            {
                m_errorStatus = "Opening dongle failed";
                return false;
            }

            Securedongle.SecuredongleControl sd = new Securedongle.SecuredongleControl();
            p1 = (ushort)moduleNo;
            p2 = 0;
            if (isChecked)
                p2 = 1;

            // p3 is forced to 0 for this call, while p4 keeps m_p4.
            p3 = (ushort)0;
            ushort retValue = sd.SecureDongle(11, ref handle, ref UID, ref retVal, ref p1, ref p2, ref p3, ref p4, buffer);

            // Only this failure path calls closeDongle in this method.
            if (retValue != (ushort)DongleError.OK)
            {
                m_errorStatus = "Error setting module no. " + moduleNo.ToString() + " (" + retValue.ToString() + ")";
                closeDongle(hwID);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The two values are then passed as p3 and p4 by openDongle, closeDongle and the write
        /// operations, and PassWordSet becomes true once both are nonzero.
        /// </summary>
        internal static void setAdvancedPasswords(ushort password1, ushort password2)
        {
            m_p3 = password1;
            m_p4 = password2;
        }

        /// <summary>
        /// Stores opts as two bytes at zone offset 8, high byte first. For example, opts = 300
        /// gives 300 &gt;&gt; 8 = 1 and (byte)300 = 44. Only the low 16 bits are kept.
        /// </summary>
        internal static bool WriteExPressoOptions(uint hwID, int opts)
        {
            byte[] buffer = new byte[2];
            buffer[0] = (byte)(opts >> 8);
            buffer[1] = (byte)(opts);

            return writeUZData(8, 2, hwID, ref buffer);
        }

        /// <summary>
        /// Queries cached dongles in order until one gives a non-null result; the loop runs on but
        /// skips the rest. It returns null if the cache is empty or no dongle gives a result. Any
        /// non-null value ends the search, including an error string or the boxed false from a
        /// failed open.
        /// </summary>
        public static object CheckExpirationDate(string module)
        {
            object expirationDate = null;
            foreach (uint hwID in SDHWIDs)
            {
                if (expirationDate == null)
                {
                    expirationDate = CheckExpirationDate(hwID, module);
                }
            }
            return expirationDate;
        }

        /// <summary>
        /// Returns a DateTime on success, null when module 5 is off, a string on other failures, or
        /// a boxed false if opening fails, so callers must check the runtime type.
        /// </summary>
        public static object CheckExpirationDate(uint dongleID, string module)
        {
            ushort handle = 0;
            ushort p1 = 0;
            ushort p2 = 0;
            ushort p3 = 0;
            ushort p4 = 0;
            uint hwID = 0;
            uint retVal = 0;
            byte[] buffer = new byte[1024];

            bool retBool = openDongle(dongleID, ref handle);

            if (!retBool)
            {
                m_errorStatus = "Opening dongle failed";
                return false;
            }


            Securedongle.SecuredongleControl sd = new Securedongle.SecuredongleControl();

            DateTime dateTime = DateTime.MinValue;
            object returnValue = null;


            // Any module name other than "Service" requires module 5 to be set. isModuleValid
            // opens and closes the dongle itself and writes its status straight into
            // m_errorStatus.
            if (module != "Service")
            {
                if (!isModuleValid(5, dongleID, ref m_errorStatus))
                {
                    if (m_errorStatus == "OK")
                    {
                        return returnValue;
                    }
                    else
                    {
                        return m_errorStatus;
                    }
                }
            }


            p1 = 0;

            // Operation 163 with p1 = 0 fills the buffer with a 16-byte date block.
            ushort retValue = sd.SecureDongle(163, ref handle, ref hwID, ref retVal, ref p1, ref p2, ref p3, ref p4, buffer);
            if (retValue == (ushort)DongleError.OK)
            {
                CopyMemory1(ref m_st, buffer, 16);

                try
                {
                    // Only year, month and day are used. An invalid stored value, such as month 0,
                    // makes the DateTime constructor throw ArgumentOutOfRangeException, which is
                    // caught below.
                    dateTime = new DateTime((int)m_st.wYear, (int)m_st.wMonth, (int)m_st.wDay);
                    returnValue = dateTime;
                }
                catch (ArgumentOutOfRangeException)
                {
                    returnValue = "Error occured: Invalid time data.";
                }
            }
            else if (retValue == 233)
            {
                // Return code 233 is turned into this message instead of the generic read failure.
                returnValue = "Dongle expired.";
            }
            else
            {
                returnValue = "Error occured: Reading expiration information failed.";
            }

            // A close failure replaces whatever result was read, even a valid date.
            retBool = closeDongle(dongleID);
            if (!retBool)
            {
                returnValue = "Closing dongle failed";
            }

            return returnValue;
        }

        /// <summary>
        /// Writes idValue as the user ID in UID through operation 9. The int is cast to uint, so -1
        /// becomes 4294967295. Only the failure path closes the dongle.
        /// </summary>
        internal static bool WriteUserID(uint hwID, int idValue)
        {
            ushort handle = 0;
            ushort p1 = m_p1;
            ushort p2 = m_p2;
            ushort p3 = m_p3;
            ushort p4 = m_p4;
            uint UID = 0;
            uint retVal = 0;
            byte[] buffer = new byte[1024];

            bool retBool = openDongle(hwID, ref handle);

            if (!retBool)
            {
                m_errorStatus = "Opening dongle failed";
                return false;
            }

            Securedongle.SecuredongleControl sd = new Securedongle.SecuredongleControl();
            UID = (uint)idValue;
            ushort retValue = sd.SecureDongle(9, ref handle, ref UID, ref retVal, ref p1, ref p2, ref p3, ref p4, buffer);

            if (retValue != (ushort)DongleError.OK)
            {
                m_errorStatus = "Error setting user ID  (" + retValue.ToString() + ")";
                closeDongle(hwID);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes an expiration date to time module timeModule through operation 162, with the
        /// 16-byte date block in the buffer.
        /// </summary>
        internal static bool WriteExpirationDate(uint hwID, int timeModule, DateTime expDate)
        {
            ushort handle = 0;
            ushort p1 = m_p1;
            ushort p2 = m_p2;
            ushort p3 = m_p3;
            ushort p4 = m_p4;
            uint UID = 0;
            uint retVal = 0;
            byte[] buffer = new byte[1024];

            bool retBool = openDongle(hwID, ref handle);

            if (!retBool)
            {
                m_errorStatus = "Opening dongle failed";
                return false;
            }

            Securedongle.SecuredongleControl sd = new Securedongle.SecuredongleControl();
            // Only these three fields of the shared m_st are set; the rest keep values from the
            // last read.
            m_st.wYear = (ushort)expDate.Year;
            m_st.wMonth = (ushort)(expDate.Month);
            m_st.wDay = (ushort)(expDate.Day);
            CopyMemory(buffer, ref m_st, 16);

            p1 = (ushort)timeModule;
            // p3 is set to 1 in place of m_p3 for this call, while p2 and p4 keep m_p2 and m_p4.
            p3 = 1;
            ushort retValue = sd.SecureDongle(162, ref handle, ref UID, ref retVal, ref p1, ref p2, ref p3, ref p4, buffer);

            if (retValue != (ushort)DongleError.OK)
            {
                m_errorStatus = "Error setting DateTime module no. " + timeModule.ToString() + " (" + retValue.ToString() + ")";
                closeDongle(hwID);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the dongle clock through operation 164 with the full time block from getSystemTime.
        /// A failed open is recorded in ErrorStatus, but the method carries on. It returns false if
        /// the operation fails, before the close step; otherwise it returns the close result.
        /// </summary>
        public static bool AdjustDongleTime(uint dongleID, DateTime newTime)
        {
            ushort handle = 0;
            ushort p1 = 0;
            ushort p2 = 0;
            ushort p3 = 0;
            ushort p4 = 0;
            uint hwID = 0;
            uint retVal = 0;
            byte[] buffer = new byte[1024];

            bool retBool = openDongle(dongleID, ref handle);

            if (!retBool)
            {
                m_errorStatus = "Opening dongle failed";
            }

            SystemTime dongleTime = getSystemTime(newTime);

            CopyMemory(buffer, ref dongleTime, 16);
            Securedongle.SecuredongleControl sd = new Securedongle.SecuredongleControl();
            ushort retValue = sd.SecureDongle(164, ref handle, ref hwID, ref retVal, ref p1, ref p2, ref p3, ref p4, buffer);

            if (retValue != (ushort)DongleError.OK)
            {
                return false;
            }

            retBool = closeDongle(dongleID);
            if (!retBool)
            {
                m_errorStatus = "Closing dongle failed";
            }

            return retBool;
        }

        /// <summary>
        /// Loads the two key files and sends them by operation 169, sets the update expiration by
        /// operation 172, then writes the header IDs by operation 170. The dongle opened at the
        /// start serves all three calls, and any failing call returns false at once.
        /// </summary>
        internal static bool PrepareUpdateFileHeader(uint dongleID, uint hid, DateTime expirationDate)
        {
            ushort handle = 0;
            ushort p1 = m_p1;
            ushort p2 = m_p2;
            ushort p3 = m_p3;
            ushort p4 = m_p4;
            uint hwID = 0;
            uint retVal = 0;

            bool retBool = openDongle(dongleID, ref handle);

            if (!retBool)
            {
                m_errorStatus = "Opening dongle failed";
                return false;
            }

            byte[] buffer = new byte[1024];
            for (int i = 0; i < 1024; i++)
            {
                buffer[i] = 0;
            }

            //Set the public and private key
            byte[] keyN = new byte[128];
            byte[] keyD = new byte[128];
            // Both keys come from files in the startup folder. If a file is missing, the helper
            // returns null and the copy loop throws NullReferenceException. A file under 128 bytes
            // gives a shorter array, and the loop throws IndexOutOfRangeException.
            keyN = setkeyN();
            keyD = setKeyD();

            // Buffer bytes 0 to 127 hold the Public.pub key and bytes 128 to 255 the Private.pri
            // key.
            for (int i = 0; i < 128; i++)
            {
                buffer[i] = keyN[i];
            } // 0  to 127 for public key

            int j = 0;
            for (int i = 128; i < 256; i++)
            {
                buffer[i] = keyD[j];
                j = j + 1;
            }
            Securedongle.SecuredongleControl sd = new Securedongle.SecuredongleControl();
            ushort retValue = sd.SecureDongle(169, ref handle, ref hwID, ref retVal, ref p1, ref p2, ref p3, ref p4, buffer);

            if (retValue != (ushort)DongleError.OK)
            {
                m_errorStatus = "Setting update keys failed";
                return false;
            }

            // Resizing to the same length leaves the array as it is; the loop clears the key bytes
            // before the next call.
            Array.Resize(ref buffer, 1024);
            for (int i = 0; i < 1024; i++)
            {
                buffer[i] = 0;
            }
            // The expiration date is spread over retVal and p1 to p4. For example, a 14:05 expiry
            // gives p3 = 14 and p4 = 5, replacing the stored values these locals held.
            retVal = (uint)expirationDate.Year;
            p1 = (ushort)expirationDate.Month;
            p2 = (ushort)expirationDate.Day;
            p3 = (ushort)expirationDate.Hour;
            p4 = (ushort)expirationDate.Minute;

            retValue = sd.SecureDongle(172, ref handle, ref hwID, ref retVal, ref p1, ref p2, ref p3, ref p4, buffer);
            if (retValue != (ushort)DongleError.OK)
            {
                m_errorStatus = "Setting update keys failed";
                return false;
            }





            //	Write dongle and hardware IDs to header
            CopyMemory2(ref buffer[12], ref hwID, 4);
            // Bytes 8 to 11 receive hid, and bytes 12 to 15 receive the hwID value written back by
            // the earlier calls, since hwID started at 0 and was passed by ref.
            CopyMemory2(ref buffer[8], ref hid, 4);

            // hwID is then reused as the operation 170 flag: 2 when hid is nonzero, 0 when it is
            // zero. p1 to p4 carry whatever operation 172 left in them.
            hwID = 2;
            if (hid == 0)
            {
                hwID = 0;
            }
            retValue = sd.SecureDongle(170, ref handle, ref hwID, ref retVal, ref p1, ref p2, ref p3, ref p4, buffer);
            if (retValue != (ushort)DongleError.OK)
            {
                m_errorStatus = "Setting update header data failed";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the whole update file into the buffer, replacing the 1024-byte array, and applies
        /// it through operation 168 with the stored values in p1 to p4. FileMode.Open throws
        /// FileNotFoundException if the file is missing.
        /// </summary>
        internal static bool UpdateDongle(uint dongleID, string updateFileName)
        {
            ushort handle = 0;
            ushort p1 = m_p1;
            ushort p2 = m_p2;
            ushort p3 = m_p3;
            ushort p4 = m_p4;
            uint hwID = 0;
            uint retVal = 0;

            bool retBool = openDongle(dongleID, ref handle);

            if (!retBool)
            {
                m_errorStatus = "Opening dongle failed";
                return false;
            }

            byte[] buffer = new byte[1024];

            using (FileStream file = new FileStream(updateFileName, FileMode.Open))
            {
                using (BinaryReader rdr = new BinaryReader(file))
                {
                    buffer = rdr.ReadBytes((int)file.Length);
                }
            }

            Securedongle.SecuredongleControl sd = new Securedongle.SecuredongleControl();
            ushort retValue = sd.SecureDongle(168, ref handle, ref hwID, ref retVal, ref p1, ref p2, ref p3, ref p4, buffer);

            if (retValue != (ushort)DongleError.OK)
            {
                m_errorStatus = "Updating dongle failed: " + retValue.ToString();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds the user ID to the pending update through operation 171 with handle 0 and no open.
        /// p1 is 4 here; the other AddUpdate calls use 1 for time data, 5 for content modules and 0
        /// for zone data.
        /// </summary>
        internal static bool AddUpdateUserID(uint userID)
        {
            ushort handle = 0;
            ushort p1 = 0;
            ushort p2 = 0;
            ushort p3 = 0;
            ushort p4 = 0;
            uint hwID = 0;
            uint retVal = 0;
            byte[] buffer = new byte[1024];

            Securedongle.SecuredongleControl sd = new Securedongle.SecuredongleControl();
            p1 = 4;
            // userID goes into buffer bytes 0 to 3 in the machine's byte order.
            CopyMemory2(ref buffer[0], ref userID, 4);
            ushort retValue = sd.SecureDongle(171, ref handle, ref hwID, ref retVal, ref p1, ref p2, ref p3, ref p4, buffer);

            if (retValue != (ushort)DongleError.OK)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the update's expiration through operation 172, using the same retVal and p1 to p4
        /// layout as PrepareUpdateFileHeader, then adds time module data through operation 171.
        /// </summary>
        internal static bool AddUpdateExpirationDate(DateTime expDate)
        {
            ushort handle = 0;
            ushort p1 = 0;
            ushort p2 = 0;
            ushort p3 = 0;
            ushort p4 = 0;
            uint hwID = 0;
            uint retVal = 0;
            byte[] buffer = new byte[1024];

            Securedongle.SecuredongleControl sd = new Securedongle.SecuredongleControl();
            retVal = (uint)expDate.Year;
            p1 = (ushort)expDate.Month;
            p2 = (ushort)expDate.Day;
            p3 = (ushort)expDate.Hour;
            p4 = (ushort)expDate.Minute;
            ushort retValue = sd.SecureDongle(172, ref handle, ref hwID, ref retVal, ref p1, ref p2, ref p3, ref p4, buffer);

            if (retValue != (ushort)DongleError.OK)
            {
                return false;
            }

            for (int i = 0; i < 1024; i++)
            {
                buffer[i] = 0;
            }

            //Add time module data
            p1 = 1;
            // p2 = 0 and p3 = 1 go with p1 = 1. p4 still holds whatever operation 172 left, and
            // bytes 0 to 3 get hwID as written back by that call.
            p2 = 0;
            p3 = 1;
            CopyMemory2(ref buffer[0], ref hwID, 4);
            retValue = sd.SecureDongle(171, ref handle, ref hwID, ref retVal, ref p1, ref p2, ref p3, ref p4, buffer);

            if (retValue != (ushort)DongleError.OK)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds "SC" to the update data through operation 171 with p2 = 500, the same zone offset
        /// writeUZData2 adds to its writes.
        /// </summary>
        internal static bool AddUpdateMelvavelConnectFunction()
        {
            ushort handle = 0;
            ushort p3 = 0;
            uint hwID = 0;
            uint retVal = 0;
            byte[] buffer = new byte[20];
            buffer[0] = (byte)'S';
            buffer[1] = (byte)'C';

            Securedongle.SecuredongleControl sd = new Securedongle.SecuredongleControl();
            ushort p1 = 0;
            ushort p2 = 500;
            ushort p4 = 2;
            // The locals p4 and p3 are passed in swapped positions, so 2 goes in the seventh
            // argument slot and 0 in the eighth. The two ExPresso AddUpdate methods below use the
            // same order.
            ushort retValue = sd.SecureDongle(171, ref handle, ref hwID, ref retVal, ref p1, ref p2, ref p4, ref p3, buffer);

            if (retValue != (ushort)DongleError.OK)
            {
                m_errorStatus = "Setting update Expresso function failed";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds a 20-byte block with "400" at bytes 0 to 2 and opts at bytes 8 and 9, high byte
        /// first, matching the layout WriteExPressoUZD and WriteExPressoOptions write directly. It
        /// passes 20 in the seventh slot and p2 = 0.
        /// </summary>
        internal static bool AddUpdateExPressoFunctionAndOptions(int opts)
        {
            ushort handle = 0;
            ushort p3 = 0;
            uint hwID = 0;
            uint retVal = 0;
            byte[] buffer = new byte[20];
            buffer[0] = (byte)'4';
            buffer[1] = (byte)'0';
            buffer[2] = (byte)'0';

            buffer[8] = (byte)(opts >> 8);
            buffer[9] = (byte)(opts);

            Securedongle.SecuredongleControl sd = new Securedongle.SecuredongleControl();
            ushort p1 = 0;
            ushort p2 = 0;
            ushort p4 = 20;
            ushort retValue = sd.SecureDongle(171, ref handle, ref hwID, ref retVal, ref p1, ref p2, ref p4, ref p3, buffer);

            if (retValue != (ushort)DongleError.OK)
            {
                m_errorStatus = "Setting update Expresso function failed";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds only the two options bytes, with p2 = 8, the zone offset WriteExPressoOptions
        /// writes to, and 4 in the seventh slot.
        /// </summary>
        internal static bool AddUpdateExPressoOptions(int opts)
        {
            byte[] buffer = new byte[2];
            buffer[0] = (byte)(opts >> 8);
            buffer[1] = (byte)(opts);
            ushort handle = 0;
            ushort p3 = 0;
            uint hwID = 0;
            uint retVal = 0;
            Securedongle.SecuredongleControl sd = new Securedongle.SecuredongleControl();
            ushort p1 = 0;
            ushort p2 = 8;
            ushort p4 = 4;
            ushort retValue = sd.SecureDongle(171, ref handle, ref hwID, ref retVal, ref p1, ref p2, ref p4, ref p3, buffer);

            if (retValue != (ushort)DongleError.OK)
            {
                m_errorStatus = "Setting update Expresso options failed";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds one module per dictionary entry. The key becomes the module number in p2, the inner
        /// bool becomes 1 or 0 in the seventh slot, and the inner int goes into buffer bytes 0 to
        /// 3. For example, {3: (42, true)} sends p2 = 3, flag 1 and bytes 2A 00 00 00 on
        /// little-endian Windows. The first failure stops the loop, and entries already sent stay
        /// added.
        /// </summary>
        internal static bool AddUpdateContentModules(Dictionary<int, KeyValuePair<int, bool>> modulesDict)
        {
            ushort handle = 0;
            ushort p3 = 0;
            uint hwID = 0;
            uint retVal = 0;
            byte[] buffer = new byte[1024];

            Securedongle.SecuredongleControl sd = new Securedongle.SecuredongleControl();
            foreach (KeyValuePair<int, KeyValuePair<int, bool>> kVP in modulesDict)
            {
                ushort p1 = 5;
                ushort p2 = (ushort)kVP.Key;
                ushort p4 = (ushort)((kVP.Value.Value == true) ? 1 : 0);
                uint moduleValue = (uint)kVP.Value.Key;

                // The same buffer is reused for every entry; only bytes 0 to 3 change each time.
                CopyMemory2(ref buffer[0], ref moduleValue, 4);
                ushort retValue = sd.SecureDongle(171, ref handle, ref hwID, ref retVal, ref p1, ref p2, ref p4, ref p3, buffer);

                if (retValue != (ushort)DongleError.OK)
                {
                    m_errorStatus = "Setting update module data failed";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs operation 166 twice into the caller's buffer. p1 and p2 are reloaded from m_p1 and
        /// m_p2 before each call because the first call can write new values into them through ref.
        /// </summary>
        internal static bool GenerateUpdateFile(uint dongleID, ref byte[] buffer)
        {
            ushort handle = 0;
            ushort p1 = 0;
            ushort p2 = 0;
            ushort p3 = 0;
            ushort p4 = 0;
            uint hwID = 0;
            uint retVal = 0;

            p1 = m_p1;
            p2 = m_p2;

            Securedongle.SecuredongleControl sd = new Securedongle.SecuredongleControl();
            ushort retValue = sd.SecureDongle(166, ref handle, ref hwID, ref retVal, ref p1, ref p2, ref p3, ref p4, buffer);

            if (retValue != (ushort)DongleError.OK)
            {
                m_errorStatus = "Setting update module data failed";
                return false;
            }

            p1 = m_p1;
            p2 = m_p2;

            retValue = sd.SecureDongle(166, ref handle, ref hwID, ref retVal, ref p1, ref p2, ref p3, ref p4, buffer);

            if (retValue != (ushort)DongleError.OK)
            {
                m_errorStatus = "Setting update module data failed";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the first 128 bytes of Private.pri from the startup folder, fewer if the file is
        /// shorter, or null if it does not exist.
        /// </summary>
        private static byte[] setKeyD()
        {
            if (!File.Exists(Application.StartupPath + @"\Private.pri"))
            {
                return null;
            }
            using (BinaryReader keyD_file = new BinaryReader(File.Open(Application.StartupPath + @"\Private.pri", FileMode.Open)))
            {
                return keyD_file.ReadBytes(128);
            }
        }

        /// <summary>
        /// Returns the first 128 bytes of Public.pub from the startup folder, fewer if the file is
        /// shorter, or null if it does not exist.
        /// </summary>
        private static byte[] setkeyN()
        {
            if (!File.Exists(Application.StartupPath + @"\Public.pub"))
            {
                return null;
            }
            using (BinaryReader KeyN_file = new BinaryReader(File.Open(Application.StartupPath + @"\Public.pub", FileMode.Open)))
            {
                return KeyN_file.ReadBytes(128);
            }
        }

        /// <summary>
        /// Returns whatever UID holds after operation 10 and 0 on an open or close failure, so a
        /// stored ID of 0 looks the same as a failure.
        /// </summary>
        public static uint UserID(uint hwID, ref byte[] buffer)
        {
            ushort handle = 0;
            ushort p1 = 0;
            ushort p2 = 0;
            ushort p3 = 0;
            ushort p4 = 0;
            uint UID = 0;
            uint retVal = 0;

            bool retBool = openDongle(hwID, ref handle);

            if (!retBool)
            {
                m_errorStatus = "Opening dongle failed";
                return 0;
            }

            Securedongle.SecuredongleControl sd = new Securedongle.SecuredongleControl();
            ushort retValue = sd.SecureDongle(10, ref handle, ref UID, ref retVal, ref p1, ref p2, ref p3, ref p4, buffer);

            retBool = closeDongle(hwID);
            if (!retBool)
            {
                m_errorStatus = "Closing dongle failed";
                return 0;
            }

            return UID;
        }

        /// <summary>
        /// Opens the dongle by hardware ID through operation 3, passing all four stored values. The
        /// library writes the handle back for the calls that follow, and a return of 0 means
        /// success.
        /// </summary>
        private static bool openDongle(uint hwID, ref ushort handle)
        {
            ushort p1 = m_p1;
            ushort p2 = m_p2;
            ushort p3 = m_p3;
            ushort p4 = m_p4;
            uint UID = hwID;
            uint retVal = 0;
            byte[] buffer = new byte[1000];
            Securedongle.SecuredongleControl sd = new Securedongle.SecuredongleControl();
            ulong err = sd.SecureDongle(3, ref handle, ref UID, ref retVal, ref p1, ref p2, ref p3, ref p4, buffer);

            if (err == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Closes through operation 4, identifying the dongle by its hardware ID in UID. The handle
        /// passed is a fresh 0, not the one from openDongle.
        /// </summary>
        private static bool closeDongle(uint hwID)
        {
            ushort p1 = m_p1;
            ushort p2 = m_p2;
            ushort p3 = m_p3;
            ushort p4 = m_p4;
            uint UID = hwID;
            uint retVal = 0;
            ushort handle = 0;
            byte[] buffer = new byte[1000];
            Securedongle.SecuredongleControl sd = new Securedongle.SecuredongleControl();
            ulong err = sd.SecureDongle(4, ref handle, ref UID, ref retVal, ref p1, ref p2, ref p3, ref p4, buffer);
            return (err == 0);
        }

        /// <summary>
        /// Copies every part of a DateTime except milliseconds. wDayOfWeek takes the DayOfWeek enum
        /// value, with Sunday as 0, so a Wednesday gives 3.
        /// </summary>
        private static SystemTime getSystemTime(DateTime newTime)
        {
            SystemTime st = new SystemTime
            {
                wYear = (ushort)newTime.Year,
                wMonth = (ushort)newTime.Month,
                wDay = (ushort)newTime.Day,
                wDayOfWeek = (ushort)newTime.DayOfWeek,
                wHour = (ushort)newTime.Hour,
                wMinute = (ushort)newTime.Minute,
                wSecond = (ushort)newTime.Second
            };
            return st;
        }

        /// <summary>
        /// Reads zone bytes 500 and 501, which WriteMelvavelConnectUZD fills, and returns true only
        /// when they decode to "SC". A failed read gives false.
        /// </summary>
        public static bool IsMelvavelConnectDongle(uint dongleID)
        {
            byte[] buffer = new byte[1000];
            bool hasUserId = readUZData(500, 2, dongleID, ref buffer);

            if (hasUserId)
            {
                // Only the first two bytes are decoded; the rest of the 1000-byte buffer is
                // ignored.
                string specConPrefix = Encoding.UTF8.GetString(buffer, 0, 2);

                return specConPrefix == "SC";
            }
            else
            {
                return false;
            }
        }
    }

}
