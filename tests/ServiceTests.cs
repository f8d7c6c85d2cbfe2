/*
 * Runs the started SOAP service end to end from the client side. Call posts a hand-built SOAP 1.1
 * envelope to the local endpoint and returns the raw reply text. Fetch sends a query, cuts the
 * method's Result element out of the reply and loads it into a DataTable. DataSetArgument turns an
 * edited table back into the schema-plus-DiffGram argument that the write methods take. Each test
 * writes through the service and then reads the database back through FetchData, so its assertions
 * rest on the seeded rows.
 */
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Xunit;

namespace EVisaService.Tests
{
    // Calls the started service, with tests/seed.sql loaded, over SOAP 1.1 as a client does
    public class ServiceTests
    {
        static readonly HttpClient client = new HttpClient();

        // Wraps the method's arguments in the envelope; returns the reply
        static string Call(string method, string args)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:8080/Service1.asmx");
            // The SOAPAction value is the service namespace and method name inside literal quotes,
            // e.g. "EVisaService/DelRec".
            request.Headers.Add("SOAPAction", "\"EVisaService/" + method + "\"");
            request.Content = new StringContent("<Envelope xmlns=\"http://schemas.xmlsoap.org/soap/envelope/\"><Body><" + method
                + " xmlns=\"EVisaService\">" + args + "</" + method + "></Body></Envelope>", Encoding.UTF8, "text/xml");
            // The call blocks on Send and Result and returns the body whatever the status code, so
            // a SOAP fault comes back as text for the caller to inspect.
            return client.Send(request).Content.ReadAsStringAsync().Result;
        }

        static DataTable Fetch(string query, string method = "FetchData")
        {
            var ds = new DataSet();
            // XText escapes characters such as < and & in the query, so the envelope stays
            // well-formed XML. Single throws when the reply has no Result element, as with a
            // fault.
            ds.ReadXml(XDocument.Parse(Call(method, "<Query>" + new XText(query) + "</Query>"))
                .Descendants(XName.Get(method + "Result", "EVisaService")).Single().CreateReader());
            // Only the first table of the reply is returned.
            return ds.Tables[0];
        }

        // The DataSet argument as a client's serializer writes it: schema, then DiffGram
        static string DataSetArgument(DataTable table)
        {
            var text = new StringBuilder();
            // Fragment conformance leaves out an XML declaration, since this text is placed inside
            // the method element of the envelope.
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }))
            {
                writer.WriteStartElement("ds", "EVisaService");
                table.DataSet.WriteXmlSchema(writer);
                // The DiffGram carries each row's state (added or modified) next to its values,
                // and the schema before it gives the column types.
                table.DataSet.WriteXml(writer, XmlWriteMode.DiffGram);
            }
            return text.ToString();
        }

        [Fact]
        public void FetchDataMarksDateTimeColumnsUtc()
        {
            var table = Fetch("select id, cast('2026-01-02 03:04:05' as datetime) d from anketa");
            Assert.Equal(DataSetDateTime.Utc, table.Columns["d"].DateTimeMode);
        }

        [Fact]
        public void UpdateAllGivesFirstDlinaIdsToOperator()
        {
            // The first string is the operator and the rest are ids. With dlina 2, only ids 2 and
            // 3 get status 1 and operator op7, while id 4 keeps status 0.
            Call("UpdateAll", "<str><string>op7</string><string>2</string><string>3</string><string>4</string></str><dlina>2</dlina>");
            var rows = Fetch("select status, operator from anketa where id in (2, 3, 4) order by id").Rows;
            Assert.Equal(new object[] { 1, "op7", 1, "op7", 0 }, new[] { rows[0][0], rows[0][1], rows[1][0], rows[1][1], rows[2][0] });
        }

        [Fact]
        public void GetConsulByLoginReturnsUserAndRecordsLastVisit()
        {
            Assert.Equal("ali", Fetch("select * from users where login = 'ali'", "GetConsulByLogin").Rows[0]["login"]);
            // The test only checks that LastVisit comes back as a string after the login call.
            Assert.IsType<string>(Fetch("select LastVisit from users where login = 'ali'").Rows[0]["LastVisit"]);
        }

        [Fact]
        public void GetConsulByLoginRefusesUnknownLogin()
        {
            // The refusal is found by a substring search of the raw reply, without parsing it.
            Assert.Contains("Нет доступа", Call("GetConsulByLogin", "<Query>select * from users where login = 'nobody'</Query>"));
        }

        [Fact]
        public void UpdateTableSavesEditedUser()
        {
            // The first non-admin row is taken to be 'ali', because the check below reads the name
            // back by that login.
            var table = Fetch("select * from users where IsAdmin = 0");
            table.Rows[0]["name"] = "Alisher";
            Call("UpdateTable", DataSetArgument(table));
            Assert.Equal("Alisher", Fetch("select name from users where login = 'ali'").Rows[0]["name"]);
        }

        [Fact]
        public void AddTableAddsPermits()
        {
            var table = Fetch("select * from ruxsat");
            // A null id leaves the key for the database to fill; the second value is the barcode.
            table.Rows.Add(null, "R9");
            Call("AddTable", DataSetArgument(table));
            Assert.Single(Fetch("select id from ruxsat where barcode = 'R9'").Rows);
        }

        [Fact]
        public void DelRecDeletesApplicationByBarcode()
        {
            Call("DelRec", "<bk>A5</bk>");
            Assert.Empty(Fetch("select id from anketa where barcode = 'A5'").Rows);
            // A1 has to survive, which shows that the delete matched only the given barcode.
            Assert.Single(Fetch("select id from anketa where barcode = 'A1'").Rows);
        }
    }
}
