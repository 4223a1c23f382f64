/*
 * Checks startup: the sensor life threshold loads as 20, the two seeded users fill the user table
 * and grid, and there are five tabs.
 */
using System.Data;
using System.Windows.Forms;
using Xunit;

[Collection("app")]
public class StartupTests
{
	Device dev;
	public StartupTests(Device d) { dev = d; }

	[Fact]
	public void StartUpOpensDbLoadsSettingsAndFillsUsers()
	{
		dev.Reset("1,山田太郎,04A1B2C3,0,0", "2,鈴木花子,04D4E5F6,0,1");
		App.Run(app =>
		{
			Assert.Equal(20, (int)app["intALC_SNS_LIFE_THRSH"]);
			Assert.Equal(2, app.Ui(() => ((DataSet)app["ds"]).Tables["mUsr"].Rows.Count));
			Assert.Equal("鈴木花子", app.Ui(() => app.Control<DataGridView>("dgvUser")[1, 1].Value));
			Assert.Equal(5, app.Ui(() => app.Control<TabControl>("tabControl1").TabCount));
		});
	}
}
