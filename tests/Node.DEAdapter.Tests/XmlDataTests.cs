using System;
using System.Data;
using System.IO;
using System.Xml;
using Node.DEAdapter.NodeBase.XML;
using Xunit;

namespace Node.DEAdapter.Tests
{
	/// <summary>
	/// XML composed from the database and XML populated into it through mapping scripts.
	/// </summary>
	public class XmlDataTests : IDisposable
	{
		private StandIn db = new StandIn();

		public void Dispose()
		{
			db.Dispose();
		}

		private string Mapping(string name)
		{
			return File.ReadAllText(Path.Combine(StandIn.Base, "Data", "Mapping", name)).Replace("@connection@", db.ConnectionString("TRI"));
		}

		private static XmlDocument Document(string name)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(StandIn.Base, "Data", "Mapping", name));
			return doc;
		}

		[Fact]
		public void ComposerRepeatsElementsPerRowAndDropsWhatHasNoData()
		{
			// Facilities 1, 2 and 4 are in IL and 3 is in IN, and only 4 has an address. Both
			// reports belong to facility 1, and only the first has a certification date.
			db.Scalar("TRI", "insert into SYS_FACILITY (FACILITY_KEY, FACILITY_SITE_NAME, CITY_NAME, STATE_CODE) values (1, 'Plant A', 'Chicago', 'IL')");
			db.Scalar("TRI", "insert into SYS_FACILITY (FACILITY_KEY, FACILITY_SITE_NAME, CITY_NAME, STATE_CODE) values (2, 'Plant B', 'Peoria', 'IL')");
			db.Scalar("TRI", "insert into SYS_FACILITY (FACILITY_KEY, FACILITY_SITE_NAME, CITY_NAME, STATE_CODE) values (3, 'Plant C', 'Gary', 'IN')");
			db.Scalar("TRI", "insert into SYS_FACILITY (FACILITY_KEY, FACILITY_SITE_NAME, CITY_NAME, STATE_CODE, LOCATION_ADDRESS) values (4, 'Plant D', 'Joliet', 'IL', '1 Main St')");
			db.Scalar("TRI", "insert into SYS_REPORT (REPORT_KEY, FACILITY_KEY, CHEMICAL_NAME, CERTIFICATION_DATE) values (1, 1, 'Benzene', '2024-03-05')");
			db.Scalar("TRI", "insert into SYS_REPORT (REPORT_KEY, FACILITY_KEY, CHEMICAL_NAME) values (2, 1, 'Lead')");

			// The caller's last key stands over the script's, and a second run gives the same.
			XmlDataComposer composer = new XmlDataComposer(Mapping("FacilityComposer.xml"), Document("FacilityTemplate.xml"));
			composer.KeyValues = new System.Collections.Hashtable();
			// Of the IL facilities 1, 2 and 4, only 1 and 2 appear when last is 3.
			composer.KeyValues["last"] = 3;
			string composed = composer.Generate();
			// A second Generate on the same composer returns the identical string, so a run leaves
			// nothing behind that changes the next.
			Assert.Equal(composed, composer.Generate());
			XmlDocument result = new XmlDocument();
			result.LoadXml(composed);
			XmlNamespaceManager ns = new XmlNamespaceManager(result.NameTable);
			ns.AddNamespace("f", "urn:facility");
			XmlNodeList facilities = result.SelectNodes("/f:Facilities/f:Facility", ns);
			Assert.Equal(2, facilities.Count);
			Assert.Equal("Plant A", facilities[0].SelectSingleNode("f:Name", ns).InnerText);
			Assert.Equal("1", facilities[0].SelectSingleNode("f:Number", ns).InnerText);
			// Facility 1 keeps Kind and First but has no Town or Note. Facility 2 has the reverse
			// and no Report, because it has no report rows.
			Assert.Equal("City", facilities[0].SelectSingleNode("f:Kind", ns).InnerText);
			Assert.Null(facilities[0].SelectSingleNode("f:Town", ns));
			Assert.Null(facilities[0].SelectSingleNode("f:Note", ns));
			Assert.Equal("first", facilities[0].SelectSingleNode("f:First", ns).InnerText);
			Assert.Equal("Benzene,Lead", facilities[0].SelectNodes("f:Report/f:Chemical", ns)[0].InnerText + "," + facilities[0].SelectNodes("f:Report/f:Chemical", ns)[1].InnerText);
			// The second report has no certification date, so its Certified element is present but
			// empty.
			Assert.Equal("2024-03-05,", facilities[0].SelectNodes("f:Report/f:Certified", ns)[0].InnerText + "," + facilities[0].SelectNodes("f:Report/f:Certified", ns)[1].InnerText);
			Assert.Equal("Plant B", facilities[1].SelectSingleNode("f:Name", ns).InnerText);
			Assert.Equal("Peoria", facilities[1].SelectSingleNode("f:Town", ns).InnerText);
			Assert.Equal("no street", facilities[1].SelectSingleNode("f:Note", ns).InnerText);
			Assert.Null(facilities[1].SelectSingleNode("f:First", ns));
			Assert.Null(facilities[1].SelectSingleNode("f:Kind", ns));
			Assert.Null(facilities[1].SelectSingleNode("f:Report", ns));

			// An @ in the SQL's own text is no key and keys after it are still replaced, a drop
			// under a missing element drops nothing, and a value with a quote is sent as a value.
			string script = Mapping("FacilityComposer.xml").Replace("where STATE_CODE", "where CITY_NAME &lt;&gt; 'a@b' and STATE_CODE")
				.Replace("<Drop>f:Kind</Drop>", "<Drop>f:Kind</Drop><Drop>f:Gone/f:Kind</Drop>");
			// With no KeyValues set on the new composer, all three IL facilities come out.
			composer = new XmlDataComposer(script, Document("FacilityTemplate.xml"));
			result.LoadXml(composer.Generate());
			Assert.Equal(3, result.SelectNodes("/f:Facilities/f:Facility", ns).Count);
			// The quoted state matches no rows, so the query still runs and the first Name is left
			// empty.
			composer.KeyValues["state"] = "I'L";
			result.LoadXml(composer.Generate());
			Assert.Equal("", result.SelectSingleNode("//f:Name", ns).InnerText);
		}

		[Fact]
		public void ComposerNeedsItsDataSourceType()
		{
			// Removing only the providerName attribute makes Generate throw with this exact
			// message.
			string mapping = Mapping("FacilityComposer.xml").Replace(" providerName=\"System.Data.SqlClient\"", "");
			Exception e = Assert.ThrowsAny<Exception>(() => new XmlDataComposer(mapping, Document("FacilityTemplate.xml")).Generate());
			Assert.Equal("DataSource Type is Not Specified", e.Message);
		}

		/// <summary>
		/// Seeds the key counters the populator draws from: 10 for SYS_FACILITY.FACILITY_KEY and 20
		/// for SYS_REPORT.REPORT_KEY.
		/// </summary>
		private void Identities()
		{
			db.Scalar("TRI", "create table PK_IDENTITY (TABLE_NAME varchar(50) NOT NULL, COLUMN_NAME varchar(50) NOT NULL, LAST_USED int, PRIMARY KEY (TABLE_NAME, COLUMN_NAME))");
			db.Scalar("TRI", "insert into PK_IDENTITY values ('SYS_FACILITY', 'FACILITY_KEY', 10)");
			db.Scalar("TRI", "insert into PK_IDENTITY values ('SYS_REPORT', 'REPORT_KEY', 20)");
		}

		[Fact]
		public void PopulatorInsertsRowsWithNewKeys()
		{
			Identities();
			// The "city" pair supplies the city for a record that does not carry one, as the
			// Springfield row shows.
			XmlDataPopulator populator = new XmlDataPopulator(Mapping("FacilityPopulator.xml"), Document("FacilityInstance.xml"));
			System.Collections.Hashtable pairs = new System.Collections.Hashtable();
			pairs["city"] = "Springfield";
			populator.KeyValuePairs = pairs;
			Assert.Equal(populator.SUCCESS, populator.Convert());

			DataTable facilities = db.Query("TRI", "select * from SYS_FACILITY order by FACILITY_KEY");
			Assert.Equal(2, facilities.Rows.Count);
			// New keys continue from the counters: facilities get 11 and 12 after 10, reports
			// start at 21 after 20, and the facility counter is left at 12.
			Assert.Equal(11, facilities.Rows[0]["FACILITY_KEY"]);
			// The trailing space in the site name is kept as given.
			Assert.Equal("Riverside ", facilities.Rows[0]["FACILITY_SITE_NAME"]);
			Assert.Equal("Springfield", facilities.Rows[1]["CITY_NAME"]);
			Assert.Equal("A", facilities.Rows[0]["STATE_CODE"]);
			Assert.Equal(12, facilities.Rows[1]["FACILITY_KEY"]);
			Assert.Equal("I", facilities.Rows[1]["STATE_CODE"]);
			DataTable reports = db.Query("TRI", "select * from SYS_REPORT order by REPORT_KEY");
			Assert.Equal(2, reports.Rows.Count);
			Assert.Equal(21, reports.Rows[0]["REPORT_KEY"]);
			Assert.Equal(11, reports.Rows[1]["FACILITY_KEY"]);
			Assert.Equal("Lead", reports.Rows[1]["CHEMICAL_NAME"]);
			// Values the instance leaves out are stored as NULL.
			Assert.Equal(DBNull.Value, reports.Rows[1]["CERTIFICATION_DATE"]);
			Assert.Equal(DBNull.Value, reports.Rows[1]["CAS_NUMBER"]);
			Assert.Equal(12, db.Scalar("TRI", "select LAST_USED from PK_IDENTITY where TABLE_NAME = 'SYS_FACILITY'"));
		}

		[Fact]
		public void PopulatorUpdatesAnExistingRow()
		{
			Identities();
			// Facility 5 exists with identifier F-2, so the populator should find and update it.
			db.Scalar("TRI", "insert into SYS_FACILITY (FACILITY_KEY, FACILITY_IDENTIFIER, FACILITY_SITE_NAME, STATE_CODE) values (5, 'F-2', 'Old Name', 'A')");
			XmlDocument instance = Document("FacilityInstance.xml");
			// Removing the first record leaves only the one that matches the existing facility.
			instance.DocumentElement.RemoveChild(instance.DocumentElement.FirstChild);
			// Keys in the SQL go as values, also where they stand bare and one follows another closely.
			string mapping = Mapping("FacilityPopulator.xml").Replace("name=\"id\"", "name=\"facilityIdentifier\"")
				.Replace("= '@id@'", "in (@facilityIdentifier@,@formerIdentifier@)");
			XmlDataPopulator populator = new XmlDataPopulator(mapping, instance);
			System.Collections.Hashtable pairs = new System.Collections.Hashtable();
			pairs["formerIdentifier"] = "F-9";
			populator.KeyValuePairs = pairs;
			Assert.Equal(populator.SUCCESS, populator.Convert());
			DataTable facilities = db.Query("TRI", "select * from SYS_FACILITY");
			Assert.Equal(1, facilities.Rows.Count);
			// The existing row is updated in place, so the table still has one row and the counter
			// stays at 10 because no new key was drawn.
			Assert.Equal("Hill Mill", facilities.Rows[0]["FACILITY_SITE_NAME"]);
			Assert.Equal("Unknown", facilities.Rows[0]["CITY_NAME"]);
			Assert.Equal("I", facilities.Rows[0]["STATE_CODE"]);
			Assert.Equal(10, db.Scalar("TRI", "select LAST_USED from PK_IDENTITY where TABLE_NAME = 'SYS_FACILITY'"));
		}

		[Fact]
		public void OracleProviderNameChoosesTheOracleAdapter()
		{
			string mapping = Mapping("FacilityPopulator.xml");
			// Convert is only expected not to succeed with the Oracle provider. The check is that
			// the provider name picked OracleDBAdapter.
			XmlDataPopulator oracle = new XmlDataPopulator(mapping.Replace("System.Data.SqlClient", "System.Data.OracleClient"), Document("FacilityInstance.xml"));
			Assert.NotEqual("SUCCESS", oracle.Convert());
			Assert.IsType<Node.DEAdapter.DB.OracleDBAdapter>(oracle.DB);
		}

		[Fact]
		public void PopulatorReportsAMissingDataSourceValue()
		{
			// Dropping the Value element that holds the connection string makes Convert return
			// this message instead of throwing.
			string mapping = Mapping("FacilityPopulator.xml").Replace("<Value>" + db.ConnectionString("TRI") + "</Value>", "");
			string result = new XmlDataPopulator(mapping, Document("FacilityInstance.xml")).Convert();
			Assert.Equal("No DataSource Value Found", result);
		}
	}
}
