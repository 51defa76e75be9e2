using System;
using System.Data;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Npgsql;
using Xunit;

/// <summary>
/// Drives the shown window as a user does; the database tests need the PostgreSQL server that
/// .ci/run starts on 127.0.0.1:5432, with the password "postgres" for the user postgres.
/// </summary>
public class BasicFormTests
{	// class BasicFormTests

	[Fact]
	public void StartReturnsZeroWhenCloseIsClicked()
	{
		String sTitle = null;
		OnIdle(() =>
		{
			Form oForm = Application.OpenForms.OfType<BasicForm>().Single();
			sTitle = oForm.Text;
			((Button)oForm.Controls["CloseButton"]).PerformClick();
		});
		Assert.Equal(0, Functions.Start(new String[0]));
		Assert.Equal("PostgresQL Tester", sTitle);
	}

	[Theory]
	[InlineData("5432")]
	[InlineData("not a port")]
	public void ExecuteShowsTheRowsOfTheQuery(String sPortNumber)
	{
		RunShown(oForm =>
		{
			Type(oForm, "postgres", sPortNumber);
			Assert.Equal(0, Execute(oForm));
			DataTable oTable = (DataTable)Grid(oForm).DataSource;
			Assert.Equal(new[] { "postgres", "template0", "template1" },
				oTable.Rows.Cast<DataRow>().Select(oRow => (String)oRow["datname"]));
		});
	}

	[Fact]
	public void WrongPasswordShowsOneFehlerBoxAndKeepsTheLastResult()
	{
		RunShown(oForm =>
		{
			Type(oForm, "postgres", "5432");
			Assert.Equal(0, Execute(oForm));
			Object oLastResult = Grid(oForm).DataSource;
			Type(oForm, "wrong", "5432");
			Assert.Equal(1, Execute(oForm));
			Assert.Same(oLastResult, Grid(oForm).DataSource);
			Assert.True(oForm.Visible);
		});
	}

	[Fact]
	public void FailedQueryShowsOneFehlerBoxAndClosesTheConnection()
	{
		RunShown(oForm =>
		{
			Type(oForm, "postgres", "5432");
			oForm.Controls["Select"].Text = "select * from no_such_table";
			Assert.Equal(1, Execute(oForm));
			using(NpgsqlConnection oConnection = new NpgsqlConnection(
				"Host=127.0.0.1;Database=postgres;Username=postgres;Password=postgres;Pooling=false"))
			{
				oConnection.Open();
				NpgsqlCommand oCommand = new NpgsqlCommand("select count(*) from pg_stat_activity"
					+ " where datname = current_database() and pid <> pg_backend_pid()", oConnection);
				// The server drops a closed connection's backend a moment after the client leaves.
				for(int i = 0; i < 20 && (long)oCommand.ExecuteScalar() > 0; i++)
				{
					System.Threading.Thread.Sleep(100);
				}
				Assert.Equal(0L, (long)oCommand.ExecuteScalar());
			}
		});
	}

	static void Type(Form oForm, String sPassword, String sPortNumber)
	{
		oForm.Controls["ServerName"].Text = "127.0.0.1";
		oForm.Controls["Database"].Text = "postgres";
		oForm.Controls["UserName"].Text = "postgres";
		oForm.Controls["Password"].Text = sPassword;
		oForm.Controls["PortNumber"].Text = sPortNumber;
		oForm.Controls["Select"].Text = "select datname from pg_database order by datname";
	}

	static DataGridView Grid(Form oForm)
	{
		return (DataGridView)oForm.Controls["Result"];
	}

	/// <summary>
	/// Clicks Execute and returns how many "Fehler" boxes it showed, closing each one.
	/// </summary>
	static int Execute(Form oForm)
	{
		int nBoxes = 0;
		Timer oTimer = new Timer { Interval = 100 };
		oTimer.Tick += (s, e) =>
		{
			foreach(Form oBox in Application.OpenForms.Cast<Form>().Where(o => o.Text == "Fehler").ToList())
			{
				nBoxes++;
				oBox.Close();
			}
		};
		oTimer.Start();
		((Button)oForm.Controls["ExecuteButton"]).PerformClick();
		oTimer.Dispose();
		return nBoxes;
	}

	static void RunShown(Action<BasicForm> oAction)
	{
		BasicForm oForm = new BasicForm();
		OnIdle(() =>
		{
			try
			{
				oAction(oForm);
			}
			finally
			{
				oForm.Close();
			}
		});
		Application.Run(oForm);
		ThrowCaught();
	}

	static ExceptionDispatchInfo oCaught;

	/// <summary>
	/// Runs the action once the message loop is idle; what it throws is rethrown by ThrowCaught.
	/// </summary>
	static void OnIdle(Action oAction)
	{
		oCaught = null;
		EventHandler oIdle = null;
		oIdle = (s, e) =>
		{
			Application.Idle -= oIdle;
			try
			{
				oAction();
			}
			catch(Exception ex)
			{
				oCaught = ExceptionDispatchInfo.Capture(ex);
			}
		};
		Application.Idle += oIdle;
	}

	static void ThrowCaught()
	{
		if(oCaught != null)
		{
			oCaught.Throw();
		}
	}
}	// class BasicFormTests
