/*
 * Exposes SOAP web methods that run SQL against a MySQL database whose connection string comes
 * from the connectstr application setting. FetchData and GetConsulByLogin run a caller-supplied
 * query and return the rows as a DataSet, and FetchData first passes its table through
 * SetUtcDateTime. The other methods change rows in the anketa, users and ruxsat tables. All
 * methods share the instance fields connection, dataAdapter and dataSet, and each method reassigns
 * connection and closes it in a finally block.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Services;
using Devart.Data.MySql;


namespace EVisaService
{
    /// <summary>
    /// Сводное описание для Service1
    /// </summary>
    [WebService(Namespace = "EVisaService")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class Service1 : System.Web.Services.WebService
    {
        /// <summary>
        /// Reassigned by every web method, so it holds whichever connection the last call created.
        /// </summary>
        public MySqlConnection connection;
        public MySqlDataAdapter dataAdapter;
        /// <summary>
        /// Shared result container; FetchData and GetConsulByLogin clear its tables before filling,
        /// so an earlier result never mixes in.
        /// </summary>
        public DataSet dataSet = new DataSet();

        /// <summary>
        /// Null when the appSettings key connectstr is absent.
        /// </summary>
        public string connectstr = System.Web.Configuration.WebConfigurationManager.AppSettings["connectstr"];

        [WebMethod]
        public DataSet FetchData(string Query)
        {
            try
            {
                connection = new MySqlConnection(connectstr);
                dataAdapter = new MySqlDataAdapter("", connection);
                // The caller's text runs as given; each result set it returns becomes one table.
                dataAdapter.SelectCommand.CommandText = Query;
                dataSet.Tables.Clear();
                // Fill opens the closed connection itself and closes it again afterwards.
                dataAdapter.Fill(dataSet);
            }

            catch (Exception err) { throw new Exception(err.Message); }
            finally { if (connection != null) connection.Close(); }
            // Only the first result table is returned; a query with no result set leaves Tables
            // empty, and indexing it throws outside the try.
            return SetUtcDateTime(dataSet.Tables[0]);
        
        }


        [WebMethod]
        public int UpdateAll(string[] str, int dlina)
        {
            int n = 0;
           
            String sql;
            try
            {
                connection = new MySqlConnection(connectstr);
               
                // str[0] holds the operator value and str[1] through str[dlina] hold ids, so dlina
                // must not exceed str.Length - 1; for example, str = {"7", "101", "102"} with
                // dlina 2 sets status 1 and operator 7 on rows 101 and 102.
                for (int i = 1; i <= dlina; i++)
                {
                    sql = "UPDATE anketa SET  status=1, operator=:operator WHERE id =:id";
                    MySqlCommand mycommand = connection.CreateCommand();
                    mycommand.CommandText = sql;
                    mycommand.Parameters.AddWithValue("operator", str[0]);
                    mycommand.Parameters.AddWithValue("id", str[i]);
                    // Opened on the first pass and kept open for the rest; with dlina 0 nothing
                    // opens and 0 is returned.
                    if (connection.State != ConnectionState.Open) connection.Open();
                    mycommand.ExecuteNonQuery();
                }
            }
            catch (Exception err)
            {
                n = -1; throw new Exception(err.Message);
            }
            finally
            {
                if (connection != null) connection.Close();
            }

            // Reached only when every update succeeded.
            return n;
        }



        [WebMethod]
        public DataSet GetConsulByLogin(string Query)
        {
            try
            {
                // Given the connection string, the adapter manages its own connection apart from
                // the connection field.
                dataAdapter = new MySqlDataAdapter("", connectstr);
                dataAdapter.SelectCommand.CommandText = Query;
                dataSet.Tables.Clear();
                dataAdapter.Fill(dataSet);
                // A result set with no rows still counts here, and Rows[0] then throws and
                // surfaces as the wrapped exception.
                if (dataSet.Tables.Count > 0)
                {
                    connection = new MySqlConnection(connectstr);
                    // Server local time formatted with the current culture, stored as text.
                    string now_data = DateTime.Now.ToString();
                    // Column index 4 of the first row is taken as the login, so the query must
                    // return it fifth.
                    var login = dataSet.Tables[0].Rows[0].ItemArray[4];
                    String sql = "UPDATE users SET  LastVisit=:lastvisit WHERE  login = :login";
                    MySqlCommand mycommand = connection.CreateCommand();
                    mycommand.CommandText = sql;
                    mycommand.Parameters.AddWithValue("lastvisit", now_data);
                    mycommand.Parameters.AddWithValue("login", Convert.ToString(login));
                    connection.Open();
                    mycommand.ExecuteNonQuery();
                }

            }

            catch (Exception err)
            { throw new Exception("Нет доступа", err); }
            finally
            {
                if (connection != null) connection.Close();
            }
            // Returns the shared dataSet itself, without the UTC conversion FetchData applies.
            return dataSet;

        }



        [WebMethod]
        public void UpdateTable(DataSet ds)
        {
            connection = new MySqlConnection(connectstr);
            connection.Open();
            var command = new MySqlCommand("select * from users where IsAdmin = 0", connection);
            var adapter = new MySqlDataAdapter(command);
            // The builder derives INSERT, UPDATE and DELETE commands for the adapter from the
            // SELECT's schema.
            var updater = new MySqlCommandBuilder(adapter);

            var ds1 = new DataSet();
            try
            {
                adapter.Fill(ds1);
                // Writes each changed row of the client's DataSet back by its RowState; unchanged
                // rows are skipped.
                adapter.Update(ds);
            }
            finally { connection.Close(); }
        }

        [WebMethod]
        public void AddTable(DataSet ds)
        {
            connection = new MySqlConnection(connectstr);
            connection.Open();

            var command = new MySqlCommand("select * from ruxsat", connection);
            var adapter = new MySqlDataAdapter(command);
            var updater = new MySqlCommandBuilder(adapter);

            var ds1 = new DataSet();
            try
            {
                adapter.Fill(ds1);
                // Only the first table of ds is written to ruxsat.
                adapter.Update(ds.Tables[0]);
            }
            finally { connection.Close(); }

        }

        [WebMethod]
        public void DelRec(string bk)
        {
            connection = new MySqlConnection(connectstr);
            // Removes every anketa row with the given barcode.
            string sql = "DELETE from anketa WHERE barcode  = :barcode";
            MySqlCommand mycommand = connection.CreateCommand();
            mycommand.CommandText = sql;
            mycommand.Parameters.AddWithValue("barcode", bk);
            // Opened before the try, so a failed Open throws without reaching Close.
            connection.Open();
            try { mycommand.ExecuteNonQuery(); }
            finally { connection.Close(); }

        }

        /// <summary>
        /// Returns a new DataSet holding a copy of source whose DateTime columns are marked UTC;
        /// source itself is left unchanged.
        /// </summary>
        private DataSet SetUtcDateTime(DataTable source)        //Дата в формате UTC
        {
            var result = new DataSet { Locale = CultureInfo.InvariantCulture };
            var dst = source.Clone();    // doesn't require locking since table isn't yet on result
            bool modifiedSchema = false;
            // DateTimeMode is set while dst is still empty, because changing it on a table with
            // rows throws for most mode changes; rows are imported afterwards.
            foreach (DataColumn column in dst.Columns)
                if (column.DataType == typeof(DateTime))
                {
                    column.DateTimeMode = DataSetDateTime.Utc;
                    modifiedSchema = true;
                }
            if (modifiedSchema)
            {
                foreach (DataRow row in source.Rows)
                    dst.ImportRow(row);
                result.Tables.Add(dst);
            }
            else
                result.Tables.Add(source.Copy());
            return result;
        }

    }
}
