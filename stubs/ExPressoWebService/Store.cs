// Part of the web service stand-in (see Program.cs): the records of each kind, kept in the data
// folder as <kind>.xml, each record the XML of its fields as the proxy sends it. The service's
// methods are Get<Kinds>(filter, order), Get<Kind>(id), Save<Kind>(record), which adds the record
// or replaces the one with its ID, and Delete<Kind>(id). A filter or order is handed to
// System.Data's DataTable.Select over the records' field values.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ExPressoWebServiceStandIn
{
    class Store
    {
        private static readonly XNamespace s_service = "http://tempuri.org/";

        /// <summary>Each kind of record: its name in the method names, in the list methods, and its type.</summary>
        private static readonly string[][] s_kinds =
        {
            new[] { "Ink", "Inks", "clsDBRecInk" },
            new[] { "PrintControlStripe", "PrintControlStripes", "clsDBRecPrintControlStripe" },
            new[] { "Target", "Targets", "clsDBRecTarget" },
            new[] { "Report", "Reports", "clsDBRecReport" },
            new[] { "Press", "Presses", "clsDBRecPress" }
        };

        private readonly string m_folder;
        private readonly Dictionary<string, List<XElement>> m_records = new Dictionary<string, List<XElement>>();

        public Store(string folder)
        {
            m_folder = folder;
            Directory.CreateDirectory(folder);
            foreach (string[] kind in s_kinds)
            {
                string file = Path.Combine(folder, kind[0] + ".xml");
                m_records[kind[0]] = File.Exists(file) ? XDocument.Load(file).Root.Elements().ToList() : new List<XElement>();
            }
        }

        /// <summary>Carries out a call; its response element.</summary>
        public XElement Call(XElement call)
        {
            string method = call.Name.LocalName;
            XElement response = new XElement(s_service + (method + "Response"));
            foreach (string[] kind in s_kinds)
            {
                List<XElement> records = m_records[kind[0]];
                if (method == "Get" + kind[1])
                {
                    response.Add(new XElement(s_service + (method + "Result"),
                        Select(records, Parameter(call, "filter"), Parameter(call, "order")).Select(r => new XElement(s_service + kind[2], r.Elements()))));
                    return response;
                }
                if (method == "Get" + kind[0])
                {
                    XElement record = records.FirstOrDefault(r => Field(r, "ID") == Parameter(call, "id"));
                    if (record != null)
                    {
                        response.Add(new XElement(s_service + (method + "Result"), record.Elements()));
                    }
                    return response;
                }
                if (method == "Save" + kind[0])
                {
                    XElement record = new XElement(s_service + kind[2], call.Elements().First().Elements());
                    int at = records.FindIndex(r => Field(r, "ID") == Field(record, "ID"));
                    if (at >= 0)
                    {
                        records[at] = record;
                    }
                    else
                    {
                        records.Add(record);
                    }
                    Save(kind[0]);
                    return response;
                }
                if (method == "Delete" + kind[0])
                {
                    records.RemoveAll(r => Field(r, "ID") == Parameter(call, "id"));
                    Save(kind[0]);
                    return response;
                }
            }
            throw new InvalidOperationException("Server did not recognize the value of HTTP Header SOAPAction: http://tempuri.org/" + method + ".");
        }

        private static string Parameter(XElement call, string name)
        {
            XElement parameter = call.Element(s_service + name);
            return parameter == null ? null : parameter.Value;
        }

        /// <summary>The value of a field of a record (its Value element), null when it has none.</summary>
        private static string Field(XElement record, string name)
        {
            XElement value = record.Elements().Where(e => e.Name.LocalName == name).Elements().FirstOrDefault(e => e.Name.LocalName == "Value");
            return value == null || (string)value.Attribute(XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance") + "nil") == "true" ? null : value.Value;
        }

        /// <summary>The records that pass the filter, in the order given; filter and order are those of DataTable.Select.</summary>
        private static List<XElement> Select(List<XElement> records, string filter, string order)
        {
            if (records.Count == 0)
            {
                return records;
            }
            DataTable table = new DataTable();
            table.Columns.Add("$record", typeof(int));
            foreach (string name in records.SelectMany(r => r.Elements()).Select(e => e.Name.LocalName).Distinct())
            {
                table.Columns.Add(name, typeof(string));
            }
            for (int i = 0; i < records.Count; i++)
            {
                DataRow row = table.NewRow();
                row["$record"] = i;
                foreach (XElement field in records[i].Elements())
                {
                    row[field.Name.LocalName] = (object)Field(records[i], field.Name.LocalName) ?? DBNull.Value;
                }
                table.Rows.Add(row);
            }
            return table.Select(filter ?? "", order ?? "").Select(r => records[(int)r["$record"]]).ToList();
        }

        private void Save(string kind)
        {
            new XDocument(new XElement("Records", m_records[kind])).Save(Path.Combine(m_folder, kind + ".xml"));
        }
    }
}
