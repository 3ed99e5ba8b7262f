/*
 * Provides static helpers for the sync code. They convert double and string arrays to and from XML
 * through XmlSerializer, escape quotes in values placed into filter strings such as Name='...',
 * and fill a record's properties with default instances by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using PersistentData;

namespace ObdeDor
{
    public static class TSHelper
    {
        /// <summary>
        /// An empty list serializes to an empty array element.
        /// </summary>
        public static string DoubleListToXml(DoubleList_p list)
        {
            // The array is serialized with indenting and without an XML declaration. An empty list
            // gives an empty array element.
            XmlSerializer serializer = new XmlSerializer(typeof(double[]));

            Double[] buff = list.ListToArray;

            StringBuilder sb = new StringBuilder();
            XmlWriterSettings ws = new XmlWriterSettings();
            ws.OmitXmlDeclaration = true;
            ws.Indent = true;
            XmlWriter xw = XmlWriter.Create(sb, ws);
            serializer.Serialize(xw, buff);
            return sb.ToString();
        }

        public static double[] XmlToDoubleList(string xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(double[]));
            double[] list;
            StringReader sr = new StringReader(xml);
            XmlTextReader xw = new XmlTextReader(sr);
            // A null XmlResolver stops the reader from fetching external resources that the input
            // refers to.
            xw.XmlResolver = null;
            list = (double[])serializer.Deserialize(xw);
            return list;
        }

        ///////////////////////

        public static string StringListToXml(string[] list)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(string[]));

            StringBuilder sb = new StringBuilder();
            XmlWriterSettings ws = new XmlWriterSettings();
            ws.OmitXmlDeclaration = true;
            ws.Indent = true;
            XmlWriter xw = XmlWriter.Create(sb, ws);
            serializer.Serialize(xw, list);
            return sb.ToString();
        }

        public static string[] XmlToStringList(string xml)
        {
            // Unlike XmlToDoubleList, a null input or any failure to parse returns null instead of
            // throwing.
            if (xml is null)
                return null;

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(string[]));
                string[] list;
                StringReader sr = new StringReader(xml);
                XmlTextReader xw = new XmlTextReader(sr);
                xw.XmlResolver = null;
                list = (string[])serializer.Deserialize(xw);
                return list;
            }
            catch (Exception)
            {
                return null;
            }
        }

        ///////////////////

        public static string EscapeFilterValue(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted filter literal: A'B
            // becomes A''B. A null value stays null.
            return value == null ? null : value.Replace("'", "''");
        }

        public static string FilterWorkstationID(string workstationID)
        {
            return String.Format(@"WorkStationID='{0}'", EscapeFilterValue(workstationID));
        }

        public static string FilterNameWorkstationID(string name, string workstationID)
        {
            // For name A'B and workstation W1 this gives Name='A''B' AND WorkStationID='W1'.
            return String.Format(@"Name='{0}' AND WorkStationID='{1}'", EscapeFilterValue(name), EscapeFilterValue(workstationID));
        }
        /// <summary>
        /// Replaces every public property of the record with a new instance of the property's type.
        /// Each property type therefore needs a parameterless constructor and each property a
        /// setter. A clsString property named ID, in any letter case, also gets its Value set to a
        /// new Guid string.
        /// </summary>
        public static void InitDBRec(object dbrec)
        {
            Type type = dbrec.GetType();
            System.Reflection.PropertyInfo[] needinit = type.GetProperties();
            foreach (System.Reflection.PropertyInfo info in needinit)
            {
                object o = System.Activator.CreateInstance(info.PropertyType);
                info.SetValue(dbrec, o, null);

                if ((info.PropertyType) == typeof(TKExPressoServer.clsString) && (info.Name.ToUpper() == "ID"))
                {
                    System.Reflection.PropertyInfo iv = info.PropertyType.GetProperty("Value");
                    iv.SetValue(o, System.Guid.NewGuid().ToString(), null);
                }
            }
        }
    }
}
