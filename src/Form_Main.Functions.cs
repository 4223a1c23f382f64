/*
 * Handles the main form's CSV export of measurement results from the SQLite database. It also
 * builds the database connection string, saves settings to setting.cnf by XML serialization, edits
 * and prints user master rows, and looks up single user columns by ID. Each database helper opens
 * its own SQLiteConnection from gDbPass, so DbPath_setup must run before any query. The tab
 * handler stores the active function in pFuncMode. For some tabs it stays in loops that pump UI
 * messages, polling readID_NB and read_mUsr_Auth until an ID with flgAuth '1' is read or pFuncMode
 * changes. Serial work is forwarded to SERIAL, and CycBufClrMd resets the flgBufClr flag that
 * CycBufClrRun acts on to empty the receive buffer.
 */
using System; 
using System.Text;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Media;
using System.Drawing.Printing;
using System.Drawing.Drawing2D;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using Microsoft.Win32;

using System.Windows.Forms.DataVisualization.Charting;


namespace ALCSTKIT
{
	public partial class Form_Main : System.Windows.Forms.Form
	{
	#region	CSV外部出力機能	
		#region　結果情報出力処理
		void btnSaveCSV_Click(object sender, EventArgs e)
		{
			// Holds the row count for the date range; it stays 0 if the count fails, which leads
			// to the no-data message.
			int dat_cnt = 0;							//データ数カウンタ

			string sql_cmd;								//SQLコマンド格納
			string tmp_dt_st = this.csvOutStDt.Text;	//CSV出力の開始日
			string tmp_dt_ed = this.csvOutEdDt.Text;	//CSV出力の終了日

			// One connection serves both the count and the export query; it is opened once, before
			// the count.
			SQLiteConnection con = new SQLiteConnection(gDbPass);

			//処理件数 = 0の場合は処理不要
			sql_cmd = "SELECT count(*) FROM vRslt ";
			// The count reads vRslt for the date range alone; the flgInput filter is applied only
			// to the export query below.
			sql_cmd += "WHERE DtTm BETWEEN @dt_st AND @dt_ed";
			sql_cmd += " ORDER BY DtTm";

			SQLiteCommand cmd = new SQLiteCommand(sql_cmd, con);
			// The start date gets ' 00:00:00' and the end date ' 23:59:59', so BETWEEN spans the
			// whole of both end days; the export query binds the same bounds again.
			cmd.Parameters.AddWithValue("@dt_st", tmp_dt_st + " 00:00:00");
			cmd.Parameters.AddWithValue("@dt_ed", tmp_dt_ed + " 23:59:59");
			con.Open();
			try
			{
				SQLiteDataReader dr = cmd.ExecuteReader();
				// count(*) without GROUP BY yields one row, so the else branch only covers a
				// reader that returns nothing.
				if (dr.Read())
				{
					dat_cnt = dr.GetInt32(0);
				}
				else
				{
					dat_cnt = 0;
				}
				dr.Close();
			}
			catch (Exception ex) 
			{
				// A failed count is only written to the console, and dat_cnt keeps 0.
				Console.Write(ex.Message);
			}

			if (dat_cnt != 0)
			{
				//ファイルダイアログを表示する（取消は出力しない）
				if (saveFileDialog.ShowDialog() == DialogResult.OK && saveFileDialog.FileName != "")
				{	//拡張子が無い場合は、デフォルトの拡張子を付ける
					// Only the exact spellings .csv and .CSV anywhere in the name count, so a name
					// of data becomes data.csv.
					if (!saveFileDialog.FileName.Contains(".csv") && !saveFileDialog.FileName.Contains(".CSV"))
					{	saveFileDialog.FileName += ".csv";
					}

					try
					{	//CSV出力用ストリーム生成
						// FileMode.Create overwrites an existing file, and Encoding.Default writes
						// in the platform's default encoding.
						StreamWriter sw = new StreamWriter(
										new FileStream(saveFileDialog.FileName, FileMode.Create),
										Encoding.Default
											 );

						// The extended format writes 20 columns under the header below; the
						// standard format writes the first 12.
						if (this.chkExtFormat.Checked)
						{	//項目名作成
							sql_cmd = "測定日時,社員番号,氏名,濃度,判定,ﾖﾐｶﾞﾅ,部門,ｵﾌﾟｼｮﾝ,属性1,属性2,属性3,備考,";
							sql_cmd += "事業所ｺｰﾄﾞ,外部取込,測定緯度,測定経度,ﾗﾝﾄﾞﾏｰｸ,ﾃﾞｰﾀ1,ﾃﾞｰﾀ2,ﾃﾞｰﾀ3";
							sw.WriteLine(sql_cmd);

							//SQL命令文作成 
							sql_cmd = "SELECT * FROM vRsltEx ";
							sql_cmd += "WHERE DtTm BETWEEN @dt_st AND @dt_ed";
							// Unless chkExtDat is checked, rows whose flgInput is '9' are left
							// out.
							if(!this.chkExtDat.Checked)
							{
							sql_cmd += " AND flgInput <> '9'";
							}
							sql_cmd += " ORDER BY DtTm";

							//CSV出力
							cmd = new SQLiteCommand(sql_cmd, con);
							cmd.Parameters.AddWithValue("@dt_st", tmp_dt_st + " 00:00:00");
							cmd.Parameters.AddWithValue("@dt_ed", tmp_dt_ed + " 23:59:59");
							try
							{
								SQLiteDataReader dr = cmd.ExecuteReader();
								// Columns are read by position from SELECT *, so the first 20
								// columns of vRsltEx must line up with the 20 header names.
								string[] str_dat = new string[20];
								while (dr.Read())
								{	for (int i = 0; i < 20; i++)
									{	if (dr.IsDBNull(i))
											str_dat[i] = "";
										else
											str_dat[i] = dr.GetString(i);

										// Each non-null column is read with GetString and written
										// as read, without quoting; a NULL becomes an empty field.
										sw.Write(str_dat[i]);
										// i <= 18 puts a comma after fields 0 to 18 and none after
										// field 19, giving 20 fields and 19 commas per line.
										if (i <= 18)
											sw.Write(",");
									}
									sw.WriteLine();
								}
								// The success message is shown before the reader and connection
								// are closed.
								MessageBox.Show(saveFileDialog.FileName + "に出力しました。", "CSVファイル出力",
												MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
								dr.Close();
								con.Close();
								con.Dispose();
							}
							catch (Exception ex) 
							{
								Console.Write(ex.Message);
							}
						}
						else
						{
							//項目名作成
							sw.WriteLine("測定日時,社員番号,氏名,濃度,判定,ﾖﾐｶﾞﾅ,部門,ｵﾌﾟｼｮﾝ,属性1,属性2,属性3,備考");
							//SQL命令文作成 
							sql_cmd = "SELECT * FROM vRsltEx ";
							sql_cmd += "WHERE DtTm BETWEEN @dt_st AND @dt_ed";
							if(!this.chkExtDat.Checked)
							{
							sql_cmd += " AND flgInput <> '9'";
							}
							sql_cmd += " ORDER BY DtTm";

							//CSV出力
							cmd = new SQLiteCommand(sql_cmd, con);
							cmd.Parameters.AddWithValue("@dt_st", tmp_dt_st + " 00:00:00");
							cmd.Parameters.AddWithValue("@dt_ed", tmp_dt_ed + " 23:59:59");
							try
							{
								SQLiteDataReader dr = cmd.ExecuteReader();
								string[] str_dat = new string[12];
								while (dr.Read())
								{	for (int i = 0; i < 12; i++)
									{	if (dr.IsDBNull(i))
											str_dat[i] = "";
										else
											str_dat[i] = dr.GetString(i);

										sw.Write(str_dat[i]);
										// This uses the same scheme as the extended branch with 12
										// columns, so i <= 10 gives 11 commas per line.
										if (i <= 10)
											sw.Write(",");
									}
									sw.WriteLine();
								}
								MessageBox.Show(saveFileDialog.FileName + "に出力しました。", "CSVファイル出力",
												MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
								dr.Close();
								con.Close();
								con.Dispose();
							}
							catch (Exception ex) 
							{
								Console.Write(ex.Message);
							}
						}

						// Closing the writer flushes the buffered lines and closes the underlying
						// FileStream.
						sw.Close();
						con.Dispose();
					}
					catch (Exception ex)
					{
						// Errors while creating or writing the file end here and are shown to the
						// user as well as written to the console.
						Console.Write(ex.Message);
						MessageBox.Show(ex.Message, "CSVファイル出力エラー",
										MessageBoxButtons.OK,MessageBoxIcon.Error);
					}
				}
				else
				{
					// Cancel or an empty file name ends the export without writing a file.
					MessageBox.Show("キャンセルしました。", "CSVファイル出力",
									MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
					return;
				}
			}
			else
			{
				MessageBox.Show("該当するデータが存在しません。", "結果表示",
								MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}

		}
		#endregion
	#endregion

	#region	全体関連処理
		private void DbPath_setup()
		{
			// gDbPass becomes 'Data Source = ' plus the startup folder, a separator and DBFNAME,
			// and every database helper in this class connects with it.
			gDbNm = DBFNAME;
			gDbPass = "Data Source = ";
			gDbPass += Application.StartupPath + Path.DirectorySeparatorChar;
			gDbPass += gDbNm;
			// A missing file only shows a warning and requests exit; Application.Exit closes the
			// message loops, but this method still returns to its caller.
			if (!File.Exists(Path.Combine(Application.StartupPath, gDbNm)))
			{
				MessageBox.Show("データベースファイル：" + gDbNm + "'が存在しません。\r\n"+
								"アプリケーションを終了します。", "警　告",
								MessageBoxButtons.OK,MessageBoxIcon.Warning);
				Application.Exit();
			}
		}
		#region シリアル関連の共通処理
		//------------------------------------
		//シリアル通信制御
			
		// ポート設定処理
		public void serialport_setup()
		{	SERIAL.serialport_auto_select();
		}	
		// ポートオープン処理
		public void serialport_open()
		{	SERIAL.serialport_open();
		}	
		// ポートクローズ処理
		public void serialport_close()
		{	SERIAL.serialport_close();
		}
		// ポート開放処理
		public void serialport_dispose()
		{	SERIAL.serialport_dispose();
		}	
		// ポートまたはタイマー正常の確認
		private bool isAliveSerialPort()
		{	return !SERIAL.pbo_serialport_dead;
		}
		//応答なしフラグクリア
		private void resetAliveSerialPort()
		{	SERIAL.pbo_serialport_dead = false;
		}
		// スレーブ機との通信タイムアウト用タイマー設定及びスタート処理
		public void timer_setup()
		{	SERIAL.timer_setup();
		}
		//測定開始応答送信
		public void alc_sns_ready_tx()
		{	SERIAL.alc_sns_ready_tx();
		}
		//受信バッファクリア
		public void rcv_buf_discard()
		{	SERIAL.rcv_buf_discard();
		}
		#endregion
	#endregion

    #region 外部通信装置接続マスタ関連処理
		private void initCmbSelPort()	//COMポート候補を列挙する
		{
			string[] ports = SerialPort.GetPortNames();	//現在のﾎﾟｰﾄをすべて取得

			// Clearing first keeps repeated calls from adding duplicate entries.
			this.cmbSelPort.Items.Clear();
			foreach (string port in ports)
			{	//接続端末選択の初期値をセットする
				cmbSelPort.Items.Add(port);
			}
			// FindString does a case-insensitive prefix match and returns -1 when nothing matches,
			// which leaves no port selected. Changing SelectedIndex here can raise
			// cmbSelPort_SelectedIndexChanged, which rewrites the settings file.
			cmbSelPort.SelectedIndex = cmbSelPort.FindString(appConfig.ComNm);
		}

		private void cmbSelPort_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Every selection change rewrites the whole appConfig to setting.cnf, not just ComNm.
			appConfig.ComNm = cmbSelPort.Text;
			//保存情報配列⇒保存用シートエリア内容書込み⇒シリアライズ処理⇒ファイル書込み
			XmlSerializer serializer = new XmlSerializer(typeof(Settings));
			FileStream fs;
			// Truncate empties an existing file so a shorter XML document leaves no trailing
			// bytes; Create is used when the file is absent because Truncate needs an existing
			// file.
			if (!File.Exists(Path.Combine(Application.StartupPath, "setting.cnf")))
			{	fs = new FileStream(Path.Combine(Application.StartupPath, "setting.cnf"), FileMode.Create);
			}
			else
			{	fs = new FileStream(Path.Combine(Application.StartupPath, "setting.cnf"), FileMode.Truncate);
			}
			serializer.Serialize(fs,appConfig);		// シリアライズおよびファイルの書込み
			fs.Close();
		}
	#endregion


	#region ユーザーマスタ登録機能関連処理
		#region ユーザマスタ入力操作処理
		#region							// ID取り込みボタン押下
		void btnIDRead_Click(object sender, EventArgs e)
		{
			try
			{
				// flg_skip stays true only if columns 0 to 3 of the current row are all empty.
				bool flg_skip = true;

				for (int n_xx = 0; n_xx < 4; n_xx++)
				{	this.dgvUser.CurrentCell = this.dgvUser[n_xx, this.dgvUser.CurrentCellAddress.Y];
					string str = Convert.ToString(this.dgvUser.CurrentCell.Value);
					if((str != "") && (str != null))
					{	flg_skip = false;
						break;
					}
				}
				if(flg_skip)
				{MessageBox.Show("社員番号、氏名、ヨミガナ、部門、削除フラグを入力後にID取り込みを行って下さい。", "注　意",
								MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				else
				{	pflgInUsrMstIdRd = true;			//ID取り込み要求をオンにする 
                    // pflgInUsrMstIdRd is true only while readID runs.
                    p_read_uid = readID();              // IDカードの取り込み。空ならキャンセル
                    pflgInUsrMstIdRd = false;			//他の機能との競合を抑制する為の処置
				    if (p_read_uid != "")				//IDカードを取りこんだら音を出す
				    {	sound_beep();
				    }

				    // The ID cell is written even when p_read_uid is empty, so a cancelled read
				    // clears the stored ID.
				    this.dgvUser.CurrentCell = this.dgvUser["ID", this.dgvUser.CurrentCellAddress.Y];
				    this.dgvUser.CurrentCell.Value = p_read_uid;
				    // The cursor moves down only if a row lies below: with RowCount 5 and Y 3, 4
				    // >= 4 moves it to row 4, while Y 4 stays put.
				    if ((this.dgvUser.RowCount - 1) >= this.dgvUser.CurrentCellAddress.Y + 1)
				    {
					    this.dgvUser.CurrentCell = this.dgvUser[this.dgvUser.CurrentCellAddress.X, this.dgvUser.CurrentCellAddress.Y + 1];
				    }
					// p_read_uid is a form field shared with the other ID-reading code, so it is
					// emptied after use.
					p_read_uid = "";
				}
			}
			catch (Exception)
			{
			}
		}
		#endregion

		#region							// 画像登録ボタン押下
		void btnImgRead_Click(object sender, EventArgs e)
		{
			string tmp_file;
			OpenFileDialog fdlg = new OpenFileDialog();
			fdlg.Title = "画像ファイルを指定して下さい。";
			fdlg.Filter = "画像ﾌｧｲﾙ(*.jpg;*.bmp)|*.jpg; *.bmp|すべてのﾌｧｲﾙ(*.*)|*.*";
			fdlg.FilterIndex = 1;
			try  //ファイルコピー処理
			{
				// Cancel leaves the grid unchanged.
				if(fdlg.ShowDialog() == DialogResult.OK)
				{	tmp_file = Path.GetFileName(fdlg.FileName);

					//img配下へファイルをコピーする
					File.Copy(fdlg.FileName, Path.Combine(Application.StartupPath, "img", tmp_file) , true);
					//ファイル名等を更新する
					this.dgvUser.CurrentCell = this.dgvUser["画像名", this.dgvUser.CurrentCellAddress.Y];
					// Only the file name is stored; printIdCard_PrintPage rebuilds the full path
					// under the img folder.
					this.dgvUser.CurrentCell.Value = tmp_file;
				    if ((this.dgvUser.RowCount - 1) >= this.dgvUser.CurrentCellAddress.Y + 1)
				    {
					    this.dgvUser.CurrentCell = this.dgvUser[this.dgvUser.CurrentCellAddress.X, this.dgvUser.CurrentCellAddress.Y + 1];
				    }
				}
			}
			catch (System.IO.IOException)
			{
				// Only IOException is caught here, for example a failed copy.
				MessageBox.Show("画像ファイルの指定に失敗しました。", "警　告",
								MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
		}
		#endregion
		#endregion

        #region ユーザーマスタ情報取得処理
        #region							// ユーザーマスタより氏名を取得
        public string read_mUsr_Nm(string uid)
		{	string Nm_rc = "";
			string Del_flg = "";

			//IDから氏名を取得する
			if (uid != "") 
			{	SQLiteConnection con = new SQLiteConnection(gDbPass);

				string sql = "SELECT Nm, DelFlg FROM mUsr WHERE Id = @uid";
				
				SQLiteCommand cmd = new SQLiteCommand(sql, con);
				cmd.Parameters.AddWithValue("@uid", uid);
				con.Open();

				try
				{
					SQLiteDataReader dr = cmd.ExecuteReader();
					// If several rows share the Id, the values of the last row read are kept.
					while (dr.Read())
					{	Nm_rc =	dr.GetString(0);
						Del_flg = dr.GetString(1);
					}
					if(Del_flg == "1")
					{ MessageBox.Show("このユーザーは削除されています。", "警　告",
									  MessageBoxButtons.OK,MessageBoxIcon.Warning);
					  Nm_rc = "del";
					}

					dr.Close();
					con.Close();
					con.Dispose();
				}
				catch (Exception) 
				{
					// On failure the warning is shown and whatever was read so far is returned.
					MessageBox.Show("氏名の取得に失敗しました。", "警　告",
									MessageBoxButtons.OK,MessageBoxIcon.Warning);
				}
			}
			return Nm_rc;
		}
		#endregion

		#region							// ユーザーマスタより社員番号を取得
		public string read_mUsr_No(string uid)
		{	string No_rc = "";

			// Unlike read_mUsr_Nm there is no empty-uid check; an unmatched Id returns ''.
			// read_mUsr_Bumon, read_mUser_OfficeCd, read_mUsr_ModeFlg and read_mUsr_Auth follow
			// the same pattern for their column.
			SQLiteConnection con = new SQLiteConnection(gDbPass);

			string sql = "SELECT No FROM mUsr WHERE Id = @uid";
			
			SQLiteCommand cmd = new SQLiteCommand(sql, con);
			cmd.Parameters.AddWithValue("@uid", uid);
			con.Open();

			try
			{
				SQLiteDataReader dr = cmd.ExecuteReader();
				while (dr.Read())
				{	No_rc =	dr.GetString(0);
				}
				
				dr.Close();
				con.Close();
				con.Dispose();
			}
			catch (Exception) 
			{
				MessageBox.Show("社員番号の取得に失敗しました。", "警　告",
								MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
			return No_rc;
		}
		#endregion

		#region							// ユーザーマスタより部門を取得
		public string read_mUsr_Bumon(string uid)
		{	string Bumon_rc = "";

			SQLiteConnection con = new SQLiteConnection(gDbPass);

			string sql = "SELECT Bmn FROM mUsr WHERE Id = @uid";
			
			SQLiteCommand cmd = new SQLiteCommand(sql, con);
			cmd.Parameters.AddWithValue("@uid", uid);
			con.Open();

			try
			{
				SQLiteDataReader dr = cmd.ExecuteReader();
				while (dr.Read())
				{	Bumon_rc =	dr.GetString(0);
				}
				
				dr.Close();
				con.Close();
				con.Dispose();
			}
			catch (Exception) 
			{
				MessageBox.Show("部門の取得に失敗しました。", "警　告",
								MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
			return Bumon_rc;
		}
		#endregion

		#region							// ユーザーマスタより属性（attr1...2...3）を取得
		public string read_mUsr_Attr(string uid)
		{	string Attr_rc = "";

			SQLiteConnection con = new SQLiteConnection(gDbPass);

			string sql = "SELECT Attr1, Attr2, Attr3 FROM mUsr WHERE Id = @uid";
			
			SQLiteCommand cmd = new SQLiteCommand(sql, con);
			cmd.Parameters.AddWithValue("@uid", uid);
			con.Open();

			try
			{
				SQLiteDataReader dr = cmd.ExecuteReader();
				// Joins Attr1 to Attr3 with '/'. Attr1 'A', Attr2 NULL, Attr3 'C' gives 'A', then
				// 'A/', then 'A//C'. NULL, 'B', NULL gives '', then 'B', then 'B/'. All NULL gives
				// '//'.
				while (dr.Read())
				{	for (int xx = 0; xx < 3; xx++)
					{if(!(dr.IsDBNull(xx)))
					 {if (Attr_rc != "")
						 {Attr_rc = Attr_rc + "/" + dr.GetString(xx);}
						else
						 {Attr_rc += dr.GetString(xx);}
					 }
					 else
					 {if(xx == 0){Attr_rc = "";}
				      else{Attr_rc += "/";}
					 }
					}
				}
				dr.Close();
				con.Close();
				con.Dispose();
			}
			catch (Exception) 
			{
				MessageBox.Show("社員番号の取得に失敗しました。", "警　告",
								MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
			return Attr_rc;
		}
		#endregion

		#region							// ユーザーマスタより事業所コードを取得
		public string read_mUser_OfficeCd(string uid)
		{	string sRet_Cd = "";

			SQLiteConnection con = new SQLiteConnection(gDbPass);

			string sql = "SELECT OfficeCd FROM mUsr WHERE Id = @uid";
			
			SQLiteCommand cmd = new SQLiteCommand(sql, con);
			cmd.Parameters.AddWithValue("@uid", uid);
			con.Open();

			try
			{
				SQLiteDataReader dr = cmd.ExecuteReader();
				while (dr.Read())
				{	sRet_Cd =	dr.GetString(0);
				}
				
				dr.Close();
				con.Close();
				con.Dispose();
			}
			catch (Exception) 
			{
				MessageBox.Show("事業所コードの取得に失敗しました。", "警　告",
								MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
			return sRet_Cd;
		}
		#endregion

		
		#region							// ユーザーマスタより動作モードを取得
		public string read_mUsr_ModeFlg(string uid)
		{	string sRet_Cd = "";

			SQLiteConnection con = new SQLiteConnection(gDbPass);

			string sql = "SELECT flgMode FROM mUsr WHERE Id = @uid";
			
			SQLiteCommand cmd = new SQLiteCommand(sql, con);
			cmd.Parameters.AddWithValue("@uid", uid);
			con.Open();

			try
			{
				SQLiteDataReader dr = cmd.ExecuteReader();
				while (dr.Read())
				{	sRet_Cd =	dr.GetString(0);
				}
				
				dr.Close();
				con.Close();
				con.Dispose();
			}
			catch (Exception) 
			{
				MessageBox.Show("動作モードの取得に失敗しました。", "警　告",
								MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
			return sRet_Cd;
		}
		#endregion

		#region							// ユーザーマスタより権限を取得
		public string read_mUsr_Auth(string uid)
		{	string Auth_rc = "";

			SQLiteConnection con = new SQLiteConnection(gDbPass);

			string sql = "SELECT flgAuth FROM mUsr WHERE Id = @uid";
			
			SQLiteCommand cmd = new SQLiteCommand(sql, con);
			cmd.Parameters.AddWithValue("@uid", uid);
			con.Open();

			try
			{
				SQLiteDataReader dr = cmd.ExecuteReader();
				while (dr.Read())
				{	Auth_rc =	dr.GetString(0);
				}
				
				dr.Close();
				con.Close();
				con.Dispose();
			}
			catch (Exception) 
			{
				MessageBox.Show("権限の取得に失敗しました。", "警　告",
								MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
			return Auth_rc;
		}
		#endregion

		#region							// ユーザーマスタより画像名を取得
		public string read_mUsr_Img(string uid)
		{	string Img_rc = "";

			SQLiteConnection con = new SQLiteConnection(gDbPass);

			string sql = "SELECT ImgNm FROM mUsr WHERE Id = @uid";
			
			SQLiteCommand cmd = new SQLiteCommand(sql, con);
			cmd.Parameters.AddWithValue("@uid", uid);
			con.Open();

			try
			{
				SQLiteDataReader dr = cmd.ExecuteReader();
				// A NULL ImgNm leaves the result ''.
				while (dr.Read())
				{	if (!(dr.IsDBNull(0)))
					{	Img_rc =		dr.GetString(0);
					}
				}
				
				dr.Close();
				con.Close();
				con.Dispose();
			}
			catch (Exception) 
			{
				MessageBox.Show("登録画像の取得に失敗しました。", "警　告",
								MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
			return Img_rc;
		}
		#endregion
		#endregion

		#region							// テプラの印刷処理
		private void printResultOne_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e) 
		{

			// Only widths '18' and '24' draw anything; any other TepraW value prints an empty
			// page.
			if(appConfig.TepraW == "18")
			{
			// Lines sit at y 1, 15, 29 and 45 from x 25, with 8 pt text for width 18.
			int pos_str_y = 1;
			int pos_str_x = 25;

			// psDtTm, psNm, psAttr, psAlcVal and psLvl are form fields that must be filled before
			// printing starts.
			e.Graphics.DrawString("日時 ： " + psDtTm , new Font("ＭＳ　Ｐゴシック", 8),Brushes.Black,
						 pos_str_x, pos_str_y);

			e.Graphics.DrawString("氏名 ： " + psNm, new Font("ＭＳ　Ｐゴシック", 8),Brushes.Black,
						 pos_str_x, pos_str_y+14);

			e.Graphics.DrawString("属性 ： " + psAttr, new Font("ＭＳ　Ｐゴシック", 8),Brushes.Black,
						 pos_str_x, pos_str_y+28);

			e.Graphics.DrawString("結果 ： " + psAlcVal + "　" + psLvl, new Font("ＭＳ　Ｐゴシック", 8),Brushes.Black,
						 pos_str_x, pos_str_y+44);
			}
			else if(appConfig.TepraW == "24")
			{
			int pos_str_y = 1;
			int pos_str_x = 25;

			// Width 24 uses the same positions with 9 pt text.
			e.Graphics.DrawString("日時 ： " + psDtTm , new Font("ＭＳ　Ｐゴシック", 9),Brushes.Black,
						 pos_str_x, pos_str_y);

			e.Graphics.DrawString("氏名 ： " + psNm, new Font("ＭＳ　Ｐゴシック", 9),Brushes.Black,
						 pos_str_x, pos_str_y+14);

			e.Graphics.DrawString("属性 ： " + psAttr, new Font("ＭＳ　Ｐゴシック", 9),Brushes.Black,
						 pos_str_x, pos_str_y+28);

			e.Graphics.DrawString("結果 ： " + psAlcVal + "　" + psLvl, new Font("ＭＳ　Ｐゴシック", 9),Brushes.Black,
						 pos_str_x, pos_str_y+44);

			}
			e.HasMorePages = false;
		}
		#endregion
    #endregion

		#region ＩＤカード印刷処理関連
		#region							// IDカード印刷ボタンイベント
		void btnPrnIdCard_Click(object sender, EventArgs e)
		{


			// ShowDialog renders the preview, which raises printIdCard_PrintPage.
			this.printPreviewDialog.Document = this.printIdCard;
			this.printPreviewDialog.ShowDialog();
		}
		#endregion

		#region							//プレビューの内容を作るイベント
		void printIdCard_PrintPage(object sender, PrintPageEventArgs ev)
		{
			//選択行のIDカード（85.6mm×54mm）
			DataGridViewRow row = this.dgvUser.Rows[Math.Max(this.dgvUser.CurrentCellAddress.Y, 0)];
			Font fnt = new Font("ＭＳ　Ｐゴシック", 11);
			// In the default printer unit of 1/100 inch, 337 by 213 is about 85.6 mm by 54 mm.
			ev.Graphics.DrawRectangle(Pens.Black, 40, 40, 337, 213);
			ev.Graphics.DrawString("社員番号 ： " + row.Cells["社員番号"].Value, fnt, Brushes.Black, 50, 60);
			ev.Graphics.DrawString("氏名 ： " + row.Cells["氏名"].Value, new Font("ＭＳ　Ｐゴシック", 14), Brushes.Black, 50, 100);
			ev.Graphics.DrawString("部門 ： " + row.Cells["部門"].Value, fnt, Brushes.Black, 50, 150);
			ev.Graphics.DrawString("ID ： " + row.Cells["ID"].Value, fnt, Brushes.Black, 50, 190);
			// An empty 画像名 yields the img folder path itself, which File.Exists rejects, so no
			// picture is drawn.
			string img = Path.Combine(Application.StartupPath, "img", Convert.ToString(row.Cells["画像名"].Value));
			if (File.Exists(img))
			{
				// The using block releases the image file once drawing is done.
				using (Image pic = Image.FromFile(img))
				{
					// The picture is scaled to 96 by 120 on the right side of the card.
					ev.Graphics.DrawImage(pic, 270, 60, 96, 120);
				}
			}
			ev.HasMorePages = false;
		}

		#endregion				
		#endregion

		#region タブコントロールのタスク
		void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
		{

			// Setting SelectedIndex back to 2 raises this handler again; the lock holds while
			// btnEdit reads '編集終了' in mode 2.
			if((btnEdit.Text == "編集終了") && (this.pFuncMode == 2))
			{	//ユーザマスタ登録でのユーザ編集が実施中は、他の機能に遷移しない
				this.tabControl1.SelectedIndex = 2;
				disp_alarm("【警　告】","編集中はモード変更できません。",
						   Color.DarkRed, 1);		
				return;
			}


			//機能切替
			switch(this.tabControl1.SelectedTab.Text.Trim())
			{	case "アルコール濃度計測":	//ＡＬＣスレーブ機との通信を行うので、通信確立にメインで時間を掛ける
					this.pFuncMode = 0;
					break;
				case "CSV外部出力":
					// Each function tab except measurement is refused while pflgInMsrMode is set,
					// and the user is sent back to tab 0.
					if (this.pflgInMsrMode)
					{	MessageBox.Show("アルコール濃度測定中は、他の機能は利用できません。", "警　告",
										MessageBoxButtons.OK,MessageBoxIcon.Warning);
						this.tabControl1.SelectedIndex = 0;
					}
					else
					{	this.pFuncMode = 1;
					}
					break;
				case "ユーザーマスタ登録":
					disp_id_auth_normal_msg();
					if (this.pflgInMsrMode)
					{	MessageBox.Show("アルコール濃度測定中は、他の機能は利用できません。", "警　告",
										MessageBoxButtons.OK,MessageBoxIcon.Warning);
						this.tabControl1.SelectedIndex = 0;
					}
					else
					{	this.pFuncMode = 2;
						//終了指示があれば離脱する
						while (true)
						{	if (pflgAppEnd == true)
							{	return;
							}
							// The loop keeps the handler running until another tab changes
							// pFuncMode or the app ends. DoEvents keeps the UI responsive, so
							// later tab changes run this handler again on top of this call.
							Thread.Sleep(200);
							Application.DoEvents();
							if (this.pFuncMode != 2)
							{	break;
							}
						}
					}
					break;
				case "IDカード設定":
					if (this.pflgInMsrMode)
					{ MessageBox.Show("アルコール濃度測定中は、他の機能は利用できません。", "警　告",
										MessageBoxButtons.OK, MessageBoxIcon.Warning);
						this.tabControl1.SelectedIndex = 0;
					}
				    else
				    {this.pFuncMode = 3;
					 disp_Id_Card_Setting(false);
					
				      do
				      {
                            // Each pass of the outer loop sets pflgInIdSettingRd and resets
                            // psAuth, then polls readID_NB until it returns a non-empty ID.
                            pflgInIdSettingRd = true;
                            psAuth = "0";
                            //IDカードを要求し、空以外にする。
                            do
						    {	p_read_uid = readID_NB();						//IDカードの取り込みを実施　空ならキャンセル
						        //オブジェクトの破棄、アプリケーションの終了で抜ける
						        if (pflgAppEnd == true)
						        {return;}
						        // Leaving mode 3 or ending the app returns at once, out of both
						        // loops.
						        if (pFuncMode != 3)
						        {return;}
						    } while (p_read_uid == "");

                            //フラグを落して戻る
						    pflgInIdSettingRd = false;

						    // Only flgAuth '1' loads the user arrays and combo boxes and ends the
						    // loop; any other ID is discarded and polling starts again.
						    psAuth = read_mUsr_Auth(p_read_uid);
						    if (psAuth == "1")
						    {SetArryFromUsrMst();					//読み取ったIDからﾕｰｻﾞﾏｽﾀの配列に読み込み」
							 SetUsersFromUsrMst();					//ｺﾝﾎﾞﾎﾞｯｸｽにﾕｰｻﾞﾏｽﾀの内容を読み込み」

						     //グラフィック状況を更新する
						     disp_Id_Card_Setting(true);
						    }
						    p_read_uid = "";

						    if (psAuth == "1")
						    {break;}
				      } while (pFuncMode == 3);
					}
					
					break;

			    case "中間点呼取込":
				    this.btnErrDataInport.Visible = false;
					if (this.pflgInMsrMode)
					{MessageBox.Show("アルコール濃度測定中は、他の機能は利用できません。", "警　告",
									 MessageBoxButtons.OK,MessageBoxIcon.Warning);
						this.tabControl1.SelectedIndex = 0;
					}
					else
					{ this.pFuncMode = 4;					        //機能選択
						disp_rd_chk_dat(false);					//表示ON

                        while (true)
					    {
                            // psAuth is reset on each pass so a previous value cannot pass the
                            // check below.
                            psAuth = "0";
                            //IDカードを要求し、空以外にする。
                            p_read_uid = readID_NB();

                            //オブジェクトの破棄、アプリケーションの終了で抜ける
						    if (pflgAppEnd == true)
						    {	return;
						    }
					
						    if (pFuncMode != 4)
						    {	return;
							}

						    //まだ読み取ってなかった場合は読み飛ばす
						    if (p_read_uid == "")
						    { continue;
						    }

						    // Polling continues until an ID with flgAuth '1' is read, after which
						    // disp_rd_chk_dat(true) is called.
						    psAuth = read_mUsr_Auth(p_read_uid);
						    if (psAuth == "1")
						    {
							    disp_rd_chk_dat(true);
						    }
							p_read_uid = "";
                            
						    if ((psAuth == "1") ||
							    (pFuncMode != 4))
						    {   break;
						    }
					    }

                        // After that read the handler waits here, pumping messages every 200 ms,
                        // until the mode changes or the app ends.
                        do
                        {
						    //アプリケーションの終了で抜ける
						    if (pflgAppEnd == true)
						    {	return;
						    }

						    System.Threading.Thread.Sleep(200);
						    Application.DoEvents();
						
						} while (pFuncMode == 4);
					}
					break;
				default:
					break;
			}
			// This runs after the switch, including after any waiting loop above has ended.
			if (this.tabControl1.SelectedTab.Text.Trim() == "ユーザーマスタ登録")
			{	disp_id_auth_normal_msg();
				
			}

		}
		#endregion

		#region 事業所登録機能

		//登録ボタンを押した時の処理
		void btnOfficeCd_Click(object sender, EventArgs e)
		{
			// The code goes into both appConfig and psOfficeCd before saving, so the running
			// session uses it even if the file write fails.
			appConfig.OfficeCd = cmbOfficeCd.Text;
			psOfficeCd = cmbOfficeCd.Text;
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(Settings));
				FileStream fs;
				// Same Create-or-Truncate scheme as cmbSelPort_SelectedIndexChanged.
				if (!File.Exists(Path.Combine(Application.StartupPath, "setting.cnf")))
				{ fs = new FileStream(Path.Combine(Application.StartupPath, "setting.cnf"), FileMode.Create);
				}
				else
				{ fs = new FileStream(Path.Combine(Application.StartupPath, "setting.cnf"), FileMode.Truncate);
				}
				serializer.Serialize(fs, appConfig);		// シリアライズおよびファイルの書込み
				fs.Close();
				MessageBox.Show("事業所を「 " + appConfig.OfficeCd + " 」で登録しました。", "確 認",
								MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				MessageBox.Show("事業所登録に失敗しました。\r\n" + ex.Message, "エラー",
								MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}


		#endregion

		#region　30秒間の無操作で受信バッファをクリアする

		/// <summary>
		/// 無操作時間カウント＆受信ﾊﾞｯﾌｧｸﾘｱ　制御
		/// </summary>
		void CycBufClrMd(bool flgOnOff)
		{	if (flgOnOff)
			{	icntTout30s = 0;
				// Turning on restarts the count from 0 and drops any pending clear request.
				flgBufClr = false;
				// The timer is started only if it is not already running.
				if (timer_30s.Enabled == false)
				{timer_30s.Start();}
			}
			else
			{	if (timer_30s.Enabled == true)
				{timer_30s.Stop();}
				// Turning off stops the timer and resets the same state as turning on.
				icntTout30s = 0;
				flgBufClr = false;
			}
		}

		/// <summary>
		/// ｸﾘｱ指示を確認し、受信ﾊﾞｯﾌｧｸﾘｱを実施
		/// </summary>
		void CycBufClrRun()
		{	if (flgBufClr)
			{	
				// This runs only when flgBufClr is set; rp, wp and dcnt are zeroed together with
				// the port buffer discard.
				SERIAL.rcv_buf_discard();
				SERIAL.rp = 0;
				SERIAL.wp = 0;
				SERIAL.dcnt = 0;
				// Clearing the flag makes each request act only once.
				flgBufClr = false;
			}
		}
		#endregion

		#region							// 空白エリアダブルクリック（測定状況表示on/off）
		void Form_Main_DoubleClick(object sender, EventArgs e)
		{
			// Turning the display off also blanks lblSnsStat; turning it on only sets the flag.
			if (flgDspSnsStat)
			{flgDspSnsStat = false;
			 lblSnsStat.Text = "";
			}
			else
			{flgDspSnsStat = true;
			}
		}
		#endregion
	}
}
