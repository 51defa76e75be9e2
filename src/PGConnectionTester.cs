/*
 * Opens a window where a PostgreSQL server, database, user, password, port and query are typed in,
 * and shows the rows the query returns in a grid. Start enables visual styles, builds the form and
 * blocks in the message loop until the form closes. _BasicForm creates and places the controls.
 * BasicForm derives from it and attaches the button handlers once the base constructor has built
 * those controls. Each Execute click builds a fresh connection from the text fields, fills a table
 * with the query result, binds it to the grid and disposes the connection, showing any exception
 * in a message box instead of ending the program.
 */
using System;
using System.Windows.Forms;
using Npgsql;
using System.Data;

/// <summary>
/// Helper methods that are used anywhere.
/// </summary>
// DO NOT CHANGE CLASS NAME. USED FOR OTHER PARTS OF PROGRAM.
public static class Functions
{
    /// <summary>
    /// The main entry point for the script. Can be used for interactive execution.
    /// </summary>
    /// <param name="asCmdLine">The command line as an array of words.</param>
    /// <returns>Return 0 when the script has run correctly. Otherwise return the error code in range 1 to 127. Codes greater or equal 129 are coded SIGNE codes (e. g. break has return code 130).</returns>
    // DO NOT CHANGE METHOD NAME AND PARAMETERS. USED FOR OTHER PARTS OF PROGRAM.
    [STAThread]
    public static int Start(String[] asCmdLine)
    {
        // nErrorCode is never reassigned, so Start returns 0 once the form has closed; query
        // errors are reported inside the form and not through this value.
        int nErrorCode = 0;
        // Visual styles must be enabled before any control is created, which is why this call
        // comes ahead of the form constructor.
        Application.EnableVisualStyles();
        Application.DoEvents();
        BasicForm oForm = new BasicForm();
        // Application.Run shows the form and blocks this thread until the form is closed, after
        // which Start returns.
        Application.Run(oForm);
        return nErrorCode;
    }
}

/// <summary>
/// Builds the window's controls in code; the fields are protected so the derived BasicForm can read
/// the text boxes and bind the grid.
/// </summary>
public class _BasicForm : System.Windows.Forms.Form
{	// class _BasicForm

	protected System.Windows.Forms.TextBox oDatabase;
	protected System.Windows.Forms.Label oSC_Database;
	protected System.Windows.Forms.Button oExecuteButton;
	protected System.Windows.Forms.DataGridView oResult;
	protected System.Windows.Forms.TextBox oSelect;
	protected System.Windows.Forms.Label oSC_Select;
	protected System.Windows.Forms.TextBox oPortNumber;
	protected System.Windows.Forms.Label oSC_PortNumber;
	protected System.Windows.Forms.TextBox oPassword;
	protected System.Windows.Forms.Label oSC_Password;
	protected System.Windows.Forms.TextBox oUserName;
	protected System.Windows.Forms.Label oSC_UserName;
	protected System.Windows.Forms.TextBox oServerName;
	protected System.Windows.Forms.Label oSC_ServerName;
	protected System.Windows.Forms.Button oCloseButton;

	// Constructor

	public _BasicForm() 
	{ 
		// All controls exist once this returns, which BasicForm's constructor relies on when it
		// attaches its handlers.
		InitializeForm();
	}  // _BasicForm

	public void InitializeForm()
	{	// InitializeForm

		this.oDatabase = new System.Windows.Forms.TextBox();
		this.oSC_Database = new System.Windows.Forms.Label();
		this.oExecuteButton = new System.Windows.Forms.Button();
		this.oResult = new System.Windows.Forms.DataGridView();
		this.oSelect = new System.Windows.Forms.TextBox();
		this.oSC_Select = new System.Windows.Forms.Label();
		this.oPortNumber = new System.Windows.Forms.TextBox();
		this.oSC_PortNumber = new System.Windows.Forms.Label();
		this.oPassword = new System.Windows.Forms.TextBox();
		this.oSC_Password = new System.Windows.Forms.Label();
		this.oUserName = new System.Windows.Forms.TextBox();
		this.oSC_UserName = new System.Windows.Forms.Label();
		this.oServerName = new System.Windows.Forms.TextBox();
		this.oSC_ServerName = new System.Windows.Forms.Label();
		this.oCloseButton = new System.Windows.Forms.Button();
		// Layout is suspended while fifteen controls are sized, anchored and added, then resumed
		// once at the end, so the form lays itself out once instead of after each addition.
		this.SuspendLayout();

		// Form BasicForm

		this.ClientSize = new System.Drawing.Size(634, 471);
		this.Location = new System.Drawing.Point(100, 100);
		this.Name = "_BasicForm";
		this.Text = "PostgresQL Tester";

		// oDatabase

		this.oDatabase.Anchor = ((System.Windows.Forms.AnchorStyles)
			( System.Windows.Forms.AnchorStyles.Top 
			| System.Windows.Forms.AnchorStyles.Left));
		// The input rows sit 22 pixels apart, from the server at y 9 down to the query at y 119,
		// each with its label at x 6 and its box at x 110.
		this.oDatabase.Location = new System.Drawing.Point(110, 31);
		this.oDatabase.Name = "Database";
		this.oDatabase.Size = new System.Drawing.Size(195, 20);
		// Tab indexes interleave labels on even numbers and their boxes on odd numbers; labels
		// take no focus, so Tab runs Server, Database, User name, Password, Port number, Select,
		// Execute, grid, Close.
		this.oDatabase.TabIndex = 3;
		this.Controls.Add(this.oDatabase);

		// oSC_Database

		this.oSC_Database.Anchor = ((System.Windows.Forms.AnchorStyles)
			( System.Windows.Forms.AnchorStyles.Top 
			| System.Windows.Forms.AnchorStyles.Left));
		this.oSC_Database.Location = new System.Drawing.Point(6, 31);
		this.oSC_Database.Name = "SC_Database";
		this.oSC_Database.Size = new System.Drawing.Size(100, 20);
		this.oSC_Database.TabIndex = 2;
		this.oSC_Database.Text = "Database";
		this.Controls.Add(this.oSC_Database);

		// oExecuteButton

		this.oExecuteButton.Anchor = ((System.Windows.Forms.AnchorStyles)
			( System.Windows.Forms.AnchorStyles.Top 
			| System.Windows.Forms.AnchorStyles.Right));
		// Anchored top and right, so the Execute button keeps its distance from the right edge
		// when the window is widened.
		this.oExecuteButton.Location = new System.Drawing.Point(523, 9);
		this.oExecuteButton.Name = "ExecuteButton";
		this.oExecuteButton.Size = new System.Drawing.Size(104, 24);
		this.oExecuteButton.TabIndex = 12;
		this.oExecuteButton.Text = "Execute";
		this.Controls.Add(this.oExecuteButton);

		// oResult

		this.oResult.Anchor = ((System.Windows.Forms.AnchorStyles)
			( System.Windows.Forms.AnchorStyles.Top 
			| System.Windows.Forms.AnchorStyles.Bottom 
			| System.Windows.Forms.AnchorStyles.Left 
			| System.Windows.Forms.AnchorStyles.Right));
		// Anchored on all four sides, the grid grows and shrinks with the window; it starts at y
		// 188, just below the query box, which runs from y 119 to 179.
		this.oResult.Location = new System.Drawing.Point(5, 188);
		this.oResult.Name = "Result";
		this.oResult.Size = new System.Drawing.Size(619, 247);
		this.oResult.TabIndex = 13;
		this.Controls.Add(this.oResult);

		// oSelect

		this.oSelect.Anchor = ((System.Windows.Forms.AnchorStyles)
			( System.Windows.Forms.AnchorStyles.Top 
			| System.Windows.Forms.AnchorStyles.Left 
			| System.Windows.Forms.AnchorStyles.Right));
		this.oSelect.Location = new System.Drawing.Point(110, 119);
		// Multiline lets a longer query span several lines, and the left and right anchors widen
		// the box with the form.
		this.oSelect.Multiline = true;
		this.oSelect.Name = "Select";
		this.oSelect.Size = new System.Drawing.Size(516, 60);
		this.oSelect.TabIndex = 11;
		this.Controls.Add(this.oSelect);

		// oSC_Select

		this.oSC_Select.Anchor = ((System.Windows.Forms.AnchorStyles)
			( System.Windows.Forms.AnchorStyles.Top 
			| System.Windows.Forms.AnchorStyles.Left));
		this.oSC_Select.Location = new System.Drawing.Point(6, 119);
		this.oSC_Select.Name = "SC_Select";
		this.oSC_Select.Size = new System.Drawing.Size(100, 20);
		this.oSC_Select.TabIndex = 10;
		this.oSC_Select.Text = "Select";
		this.Controls.Add(this.oSC_Select);

		// oPortNumber

		this.oPortNumber.Anchor = ((System.Windows.Forms.AnchorStyles)
			( System.Windows.Forms.AnchorStyles.Top 
			| System.Windows.Forms.AnchorStyles.Left));
		this.oPortNumber.Location = new System.Drawing.Point(110, 97);
		this.oPortNumber.Name = "PortNumber";
		this.oPortNumber.Size = new System.Drawing.Size(195, 20);
		this.oPortNumber.TabIndex = 9;
		this.Controls.Add(this.oPortNumber);

		// oSC_PortNumber

		this.oSC_PortNumber.Anchor = ((System.Windows.Forms.AnchorStyles)
			( System.Windows.Forms.AnchorStyles.Top 
			| System.Windows.Forms.AnchorStyles.Left));
		this.oSC_PortNumber.Location = new System.Drawing.Point(6, 97);
		this.oSC_PortNumber.Name = "SC_PortNumber";
		this.oSC_PortNumber.Size = new System.Drawing.Size(100, 20);
		this.oSC_PortNumber.TabIndex = 8;
		this.oSC_PortNumber.Text = "Port number";
		this.Controls.Add(this.oSC_PortNumber);

		// oPassword

		this.oPassword.Anchor = ((System.Windows.Forms.AnchorStyles)
			( System.Windows.Forms.AnchorStyles.Top 
			| System.Windows.Forms.AnchorStyles.Left));
		this.oPassword.Location = new System.Drawing.Point(110, 75);
		this.oPassword.Name = "Password";
		this.oPassword.Size = new System.Drawing.Size(195, 20);
		this.oPassword.TabIndex = 7;
		this.Controls.Add(this.oPassword);

		// oSC_Password

		this.oSC_Password.Anchor = ((System.Windows.Forms.AnchorStyles)
			( System.Windows.Forms.AnchorStyles.Top 
			| System.Windows.Forms.AnchorStyles.Left));
		this.oSC_Password.Location = new System.Drawing.Point(6, 75);
		this.oSC_Password.Name = "SC_Password";
		this.oSC_Password.Size = new System.Drawing.Size(100, 20);
		this.oSC_Password.TabIndex = 6;
		this.oSC_Password.Text = "Password";
		this.Controls.Add(this.oSC_Password);

		// oUserName

		this.oUserName.Anchor = ((System.Windows.Forms.AnchorStyles)
			( System.Windows.Forms.AnchorStyles.Top 
			| System.Windows.Forms.AnchorStyles.Left));
		this.oUserName.Location = new System.Drawing.Point(110, 53);
		this.oUserName.Name = "UserName";
		this.oUserName.Size = new System.Drawing.Size(195, 20);
		this.oUserName.TabIndex = 5;
		this.Controls.Add(this.oUserName);

		// oSC_UserName

		this.oSC_UserName.Anchor = ((System.Windows.Forms.AnchorStyles)
			( System.Windows.Forms.AnchorStyles.Top 
			| System.Windows.Forms.AnchorStyles.Left));
		this.oSC_UserName.Location = new System.Drawing.Point(6, 53);
		this.oSC_UserName.Name = "SC_UserName";
		this.oSC_UserName.Size = new System.Drawing.Size(100, 20);
		this.oSC_UserName.TabIndex = 4;
		this.oSC_UserName.Text = "User name";
		this.Controls.Add(this.oSC_UserName);

		// oServerName

		this.oServerName.Anchor = ((System.Windows.Forms.AnchorStyles)
			( System.Windows.Forms.AnchorStyles.Top 
			| System.Windows.Forms.AnchorStyles.Left));
		this.oServerName.Location = new System.Drawing.Point(110, 9);
		this.oServerName.Name = "ServerName";
		this.oServerName.Size = new System.Drawing.Size(195, 20);
		this.oServerName.TabIndex = 1;
		this.Controls.Add(this.oServerName);

		// oSC_ServerName

		this.oSC_ServerName.Anchor = ((System.Windows.Forms.AnchorStyles)
			( System.Windows.Forms.AnchorStyles.Top 
			| System.Windows.Forms.AnchorStyles.Left));
		this.oSC_ServerName.Location = new System.Drawing.Point(6, 9);
		this.oSC_ServerName.Name = "SC_ServerName";
		this.oSC_ServerName.Size = new System.Drawing.Size(100, 20);
		this.oSC_ServerName.TabIndex = 0;
		this.oSC_ServerName.Text = "Server";
		this.Controls.Add(this.oSC_ServerName);

		// oCloseButton

		this.oCloseButton.Anchor = ((System.Windows.Forms.AnchorStyles)
			( System.Windows.Forms.AnchorStyles.Bottom 
			| System.Windows.Forms.AnchorStyles.Right));
		// OKButtonClick closes the form; BasicForm attaches a further Click handler to this same
		// button.
		this.oCloseButton.Click += new System.EventHandler(this.OKButtonClick);
		// Anchored bottom and right, so Close stays in the lower right corner when the window is
		// resized.
		this.oCloseButton.Location = new System.Drawing.Point(523, 440);
		this.oCloseButton.Name = "CloseButton";
		this.oCloseButton.Size = new System.Drawing.Size(104, 24);
		this.oCloseButton.TabIndex = 14;
		this.oCloseButton.Text = "Close";
		this.Controls.Add(this.oCloseButton);
		this.ResumeLayout();
	}  // InitializeForm

	// event OKButtonClick

	public void OKButtonClick(System.Object sender, System.EventArgs e)
	{
		this.Close();
	}  // OKButtonClick


}  // class _BasicForm

/// <summary>
/// Adds behaviour to the layout from _BasicForm: the two button handlers and the query run.
/// </summary>
public class BasicForm : _BasicForm
{	// class BasicForm

	// Constructor

	public BasicForm() : base()
	{	// BasicForm
		// Runs after the base constructor, so oCloseButton and oExecuteButton already exist when
		// the handlers are attached; the true that Initialize returns is not used.
		this.Initialize();
	}	// BasicForm


	public bool Initialize()
	{
		oCloseButton.Click += CloseButtonClick;
		oExecuteButton.Click += ExecuteButtonClick;
		return true;
	}


	// event CloseButtonClick

	public void CloseButtonClick(System.Object sender, System.EventArgs e)
	{
		this.Close();
	}  // event CloseButtonClick

	public void ExecuteButtonClick(System.Object sender, System.EventArgs e)
	{
		// The query runs on the UI thread, so the window does not repaint or react to clicks until
		// ReadData returns or fails.
		ReadData();
	}

	public void ReadData()
	{
		NpgsqlConnection oConnection = null;
		try
		{
			NpgsqlConnectionStringBuilder oConnectionString = new NpgsqlConnectionStringBuilder();

			// Trimming removes stray spaces pasted in with the values, but not from the password,
			// where a space may belong to it; an empty field still goes in as an empty value and
			// makes Open fail.
			oConnectionString.Host = this.oServerName.Text.Trim();
			oConnectionString.Database = this.oDatabase.Text.Trim();
			oConnectionString.Username = this.oUserName.Text.Trim();
			oConnectionString.Password = this.oPassword.Text;
			// Port is set only when the field holds a whole number: "5433" parses and is used,
			// while an empty or non-numeric entry such as "abc" is ignored and the builder keeps
			// its default port.
			if(!String.IsNullOrEmpty(this.oPortNumber.Text.Trim()))
			{
				int nPortNumber = 0;
				if(int.TryParse(this.oPortNumber.Text.Trim(), out nPortNumber))
				{
					oConnectionString.Port = nPortNumber;
				}
			}
			// MaxAutoPrepare 0 keeps Npgsql from preparing statements automatically.
			// CommandTimeout is in seconds, so a query may run five minutes before it fails with
			// an error. With pooling off, disposing the connection closes it and does not return
			// it to a pool.
			oConnectionString.MaxAutoPrepare = 0;
			oConnectionString.CommandTimeout = 300;
			oConnectionString.Pooling = false;

			String sConnectionString = oConnectionString.ToString();

			oConnection = new NpgsqlConnection(sConnectionString);
			oConnection.Open();

			// Open throws when it cannot connect, so a failure goes to the catch block; this test
			// covers only the case where Open returns without the state being Open.
			if(oConnection.State == System.Data.ConnectionState.Open)
			{
				// Because the connection is already open, Fill uses it as it is and leaves it
				// open, which is why it is closed explicitly below.
				NpgsqlDataAdapter oAdapter = new NpgsqlDataAdapter(this.oSelect.Text, oConnection);
				DataSet oDataSet = new DataSet();

				oAdapter.Fill(oDataSet);

				// Only the first result set is shown; if the query returns none, Tables[0] throws,
				// the message box reports it and the grid keeps its previous contents.
				DataTable oDataTable = oDataSet.Tables[0];
				oDataSet = null;
				oConnection.Close();

				// The DataTable holds the rows in memory, so the grid can bind to it after the
				// connection is closed; each run replaces the previous table.
				oResult.DataSource = oDataTable;
			}
		}
		catch(Exception e)
		{
			// Any failure, whether connecting, running the SQL or reading the result, ends up here
			// and shows the exception message with the form as owner.
			MessageBox.Show(this, e.Message, "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
		finally
		{
			// Runs on success and on failure alike, so a failed query does not leave the server
			// connection open until garbage collection.
			if(oConnection != null)
			{
				oConnection.Dispose();
			}
		}
        
	}
}	// class BasicForm
