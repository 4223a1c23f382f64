/*
 * Reads setting.cnf, prepares the database, serial port and timers, then runs the measuring loop
 * on the UI thread. Form_Main_Shown queues msr_wait_loop, which polls the card reader every 50 ms
 * and pumps messages with Application.DoEvents. A known card leads to either an attendance entry
 * or an alcohol measurement. Closing is two-step: FormClosing sets pflgAppEnd and cancels, and the
 * loop then exits and calls Close again. The rest of the file reads card blocks (including
 * mid-shift records with BCD UTC time and coordinates), converts text and times, and shows alarms.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Media;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace ALCSTKIT
{
	public partial class Form_Main : System.Windows.Forms.Form
	{
	#region	定数・変数定義
		const string DBFNAME = "alcstkit.db";		//データベースファイル名
		/// <summary>
		/// Also sizes dblRsltVal, one slot per sample.
		/// </summary>
		const int MSR_ALC_POINT = 53;				//測定値取得数（53回）
		const int RFID_RD_TIMEOUT = 15;				//IDカード読取待ち時間（秒）
		const int ALC_AIR_RFRSH_TIME = 20;			//受信待ち回数
		const int ALC_SNS_LIFE_CHK_CNT = 100;		//センサー寿命チェック回数
		const int ALC_RESP_WAIT = 50;				//返答待ち時間（ms）
		const int SOUND_ERR = 0;
		const int SOUND_EXCLAMATION = 1;

		//IDカードから読み込んだ測定結果
		struct ID_DAT
		{
			/// <summary>
			/// Set to 1 when the high nibble of the record's first byte is 0x1.
			/// </summary>
			public byte bytDatStat;		//1:測定データあり
			public string sDtTm;
			public string sAlcVal;
			public string sLvl;
			public string sIdo;
			public string sKeido;
		}

		/// <summary>
		/// Only a placeholder until Form_Main_Load replaces it with the deserialized setting.cnf.
		/// </summary>
		Settings appConfig = new Settings();
		string gDbNm, gDbPass;
		string st_id = "", ed_id = "", p_read_uid = "";
		string psId, psNm, psAttr, psAlcVal, psLvl, psDtTm, psOpt, psMode, psAuth, psOfficeCd, pstrAttr;
		/// <summary>
		/// Any value other than 0 makes msr_wait_loop skip card polling completely.
		/// </summary>
		int pFuncMode = 0;							//0:計測 1:CSV 2:ﾕｰｻﾞﾏｽﾀ 3:IDｶｰﾄﾞ設定 4:中間点呼取込
		/// <summary>
		/// Set from the combo index through the table {0,1,3}, so 2 is never stored; index 2
		/// becomes 3.
		/// </summary>
		int flgProcMode = 0;						//0:測定 1:勤怠 3:テスト測定
		int cnt_samp, cnt_max_upd, cnt_gard, limtCnt;
		double max_val;
		double[] dblRsltVal = new double[MSR_ALC_POINT];
		double dblALC_CORCT_VAL;
		int icntTout1s, icntTout10s, icntTout30s, icntTout1m, icntToutCal, istatElapse30s;
		int intALC_SNS_LIFE_THRSH, intALC_SNS_RST_INTERVAL, intSnsLifeChkCnt, intPrevResetCnt;
		byte pbytIdVer, pbytIdMaxBlock, pbytIdDatWrIdx, pbytIdMsrMode, pbytIdDatCount;
		/// <summary>
		/// Filled from index 0 by btnRdChkDat_Click, with pbytIdDatCount holding the number used.
		/// </summary>
		ID_DAT[] rdIdDat = new ID_DAT[64];
		string[][] pstrUsrMst = new string[0][];	//ﾕｰｻﾞﾏｽﾀ配列（社員番号,氏名,ID）
		StreamWriter sw_cal;
		SQLiteDataAdapter datadpt;
		DataSet ds;
		/// <summary>
		/// pflgAppEnd is the exit signal that every wait loop in this file checks.
		/// </summary>
		bool pflgAppEnd, pflgInMsrMode, pflgInUsrMstIdRd, pflgInIdSettingRd, pflgSnsReset;
		bool flgCalOK, flgInBgCal, flgInWarmup, flgWakeup, flgBufClr, flgTout10s, flgDspSnsStat;
		bool flgInvalidJudgment, flgMukouOn, flgGPSDatOK;
	#endregion

		public Form_Main()
		{
			InitializeComponent();
		}

	#region	起動・終了
		private void Form_Main_Load(object sender, EventArgs e)
		{
			//設定ファイル読込
			XmlSerializer serializer = new XmlSerializer(typeof(Settings));
			// setting.cnf must sit next to the executable, because FileMode.Open throws if it is
			// missing.
			using (FileStream fs = new FileStream(Path.Combine(Application.StartupPath, "setting.cnf"), FileMode.Open))
			{
				appConfig = (Settings)serializer.Deserialize(fs);
			}
			// int.Parse throws if these config strings are not plain integers.
			intALC_SNS_LIFE_THRSH = int.Parse(appConfig.AlcSnsThrshLoose);
			intALC_SNS_RST_INTERVAL = int.Parse(appConfig.AlcSnsRstInterval);
			intSnsLifeChkCnt = int.Parse(appConfig.AlcSnsWarmupCnt);
			flgInvalidJudgment = (appConfig.InvalidJudgment == "1");
			psOfficeCd = appConfig.OfficeCd;
			cmbOfficeCd.SelectedItem = psOfficeCd;
			cmbProcMode.SelectedIndex = 0;

			// gDbNm is read right after this call. If the database file is absent, Load returns
			// before the port, timers and grids are set up.
			DbPath_setup();
			if (!File.Exists(Path.Combine(Application.StartupPath, gDbNm)))
			{
				return;
			}
			initCmbSelPort();
			serialport_setup();
			timer_setup();
			dspRsltView();
			dspUsrMstView();
		}

		private void Form_Main_Shown(object sender, EventArgs e)
		{
			// BeginInvoke lets Shown return and the form paint first; the loop then runs on the UI
			// thread and stays responsive through DoEvents.
			this.BeginInvoke(new MethodInvoker(msr_wait_loop));
		}

		private void Form_Main_FormClosing(object sender, FormClosingEventArgs e)
		{
			// The first close only flags and cancels. The loop exits, calls Close at its end, and
			// comes back here with the flag set. Only then is the serial port released, so it is
			// never disposed under a running poll.
			if (!pflgAppEnd)
			{	//測定受付ループを抜けてから閉じ直す（msr_wait_loop の最後）
				pflgAppEnd = true;
				e.Cancel = true;
				return;
			}
			serialport_dispose();
		}
	#endregion

	#region	アルコール濃度計測（測定受付ループ）
		private void msr_wait_loop()
		{
			flgWakeup = true;
			flgInWarmup = true;
			while (!pflgAppEnd)
			{
				Thread.Sleep(50);
				Application.DoEvents();
				// Other tabs and the card-reading dialogs use the reader at those times.
				if (pFuncMode != 0 || pflgInUsrMstIdRd || pflgInIdSettingRd)
				{
					continue;
				}

				CycBufClrMd(true);
				// After a sensor reset, flgCalOK is cleared so that calibration has to succeed
				// again.
				if (pflgSnsReset)
				{	//センサーリセット後はキャリブレーションをやり直す
					try
					{
						serial_start();
						SERIAL.alc_sns_reset_tx();
					}
					catch (Exception)
					{
					}
					pflgSnsReset = false;
					flgCalOK = false;
				}
				p_read_uid = readID_NB();
				CycBufClrRun();
				if (p_read_uid == "" && !flgCalOK)
				{
					bg_chngSnsLife();	//カードをかざすと打ち切る
				}
				if (flgCalOK)
				{
					flgInWarmup = false;
				}
				// Checked again because DoEvents during the read can end the app or switch tabs.
				if (p_read_uid == "" || pflgAppEnd || pFuncMode != 0)
				{
					continue;
				}

				//IDカード読取
				psId = p_read_uid;
				psNm = read_mUsr_Nm(psId);
				// An empty or "del" name is rejected as an unregistered card, with a 3-second
				// alarm.
				if (psNm == "" || psNm == "del")
				{
					play_sound(SOUND_ERR);
					disp_alarm("【警　告】", "登録されていないＩＤカードです。", Color.DarkRed, 3);
					continue;
				}
				psAttr = read_mUsr_Attr(psId);
				psMode = read_mUsr_ModeFlg(psId);
				string img = read_mUsr_Img(psId);
				picUsr.ImageLocation = (img == "") ? null : Path.Combine(Application.StartupPath, "img", img);
				lblUsrNm.Text = psNm;

				rd_id_blk0();

				// Example: "テスト測定" is index 2, which maps to 3.
				flgProcMode = new int[] { 0, 1, 3 }[cmbProcMode.SelectedIndex];
				if (flgProcMode == 1)
				{	//勤怠
					psDtTm = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
					pstrAttr = cmbProcMode.Text;
					wrKintaiDb();
					lblRslt.Text = pstrAttr;
					dspRsltView();
				}
				else
				{	//測定・テスト測定
					psOpt = cmbProcMode.Text;
					pflgInMsrMode = true;
					CycBufClrMd(false);
					icntTout1m = 0;
					timer_1m.Start();
					int ret = msr_alc();
					timer_1m.Stop();
					pflgInMsrMode = false;
					if (pflgAppEnd)
					{
						break;
					}
					if (ret == 0)
					{
						psDtTm = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
						// Example: max_val 0.032 gives "<0.05" and 未検出; 0.120 gives "0.120" and
						// 検出.
						psAlcVal = (max_val >= 0.05) ? max_val.ToString("0.000") : "<0.05";
						psLvl = (max_val >= 0.05) ? "検出" : "未検出";
						wrRsltDb();
						lblMsg.Text = "測定終了";
						lblRslt.Text = psAlcVal + "  " + psLvl;
						// The result is already in the database at this point, so a print failure
						// only shows a message.
						if (appConfig.TepraW == "18" || appConfig.TepraW == "24")
						{
							try
							{
								printResultOne.Print();
							}
							catch (Exception ex)
							{
								MessageBox.Show("ラベル印刷でエラーが発生しました。\r\n" + ex.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Hand);
							}
						}
						// Results are written back to the card only when byte 3 of block 0 is
						// nonzero.
						if (pbytIdMsrMode != 0)
						{
							wrtRsltIdCard();
						}
						dspRsltView();
					}
					else
					{
						string msg = "ＩＤカードが読み取れないか、測定者が異なります。";
						// Any other nonzero code keeps the default card or person message.
						switch (ret)
						{
							case -3: msg = "センサーの準備ができていないか、PALCKITが接続されていません。"; break;
							case -4: msg = "空気清浄がタイムアウトしました。"; break;
							case -5: msg = "温度異常を検出しました。"; break;
							case 3: msg = "ウォームアップ状況が不明です。"; break;
						}
						play_sound(SOUND_ERR);
						disp_alarm("【測定エラー】", msg + "\r\n測定結果は記録されません。", Color.DarkRed, 3);
					}
				}

				//カードが離されるまで待つ
				while (!pflgAppEnd && readID_NB() == psId)
				{
					// Waiting until the same UID stops reading keeps one tap from starting a
					// second pass.
					Thread.Sleep(50);
				}
				lblMsg.Text = "ＩＤカードをかざして下さい。";
			}
			// This Close comes back into FormClosing with pflgAppEnd already true, so the form
			// really closes.
			this.Close();	//終了指示（FormClosing で取り消した閉じる操作）
		}

		//キャリブレーション判定OKの保持時間
		private void timer_cal_Tick(object sender, EventArgs e)
		{
			// With the 1000 ms interval, this counts seconds; after BgCalDuration seconds the
			// calibration result expires.
			icntToutCal++;
			if (icntToutCal >= int.Parse(appConfig.BgCalDuration))
			{
				timer_cal.Stop();
				flgCalOK = false;
			}
		}

		private void chkDispExtDat_CheckedChanged(object sender, EventArgs e)
		{
			dspRsltView();
		}

		/// <summary>
		/// Mono の DataGridView は新しい行の追加（AddNew）で行を二重に確定・表示するため、Mono では新しい行を使わず、
		/// 編集中と行がない時（[編集] が先頭行を選ぶ）は表の最後に空行を１行置いて新しい行の代わりにする。
		/// 編集終了で読取専用に戻る時は保存の前に除く（Windows では何もしない）
		/// </summary>
		private void dgvUser_NewRowOnMono(object sender, EventArgs e)
		{
			// The Mono.Runtime type exists only when running under Mono.
			if (Type.GetType("Mono.Runtime") == null) return;
			dgvUser.AllowUserToAddRows = false;
			DataTable tbl = ds.Tables["mUsr"];
			DataRow last = tbl.Rows.Count > 0 ? tbl.Rows[tbl.Rows.Count - 1] : null;
			// The row counts as blank only if it is a newly added row whose every cell is DBNull.
			bool blank = last != null && last.RowState == DataRowState.Added && Array.TrueForAll(last.ItemArray, v => v == DBNull.Value);
			// Only dgvUser's own event while read-only removes the blank row, so leaving edit mode
			// drops it before saving. Entering edit mode, or an empty table, adds one.
			if (blank && sender == dgvUser && dgvUser.ReadOnly) last.Delete();
			else if (!blank && (!dgvUser.ReadOnly || tbl.Rows.Count == 0)) tbl.Rows.Add(tbl.NewRow());
		}
	#endregion

	#region	PALCKIT（IDカード）
		private void serial_start()
		{
			SERIAL.serialport_open();
		}

		private void serial_stop()
		{
			SERIAL.serialport_close();
		}

		//IDカードのUID読込（非ブロッキング版）　カードなしは""
		private string readID_NB()
		{
			Application.DoEvents();
			try
			{
				serial_start();
				byte[] uid = SERIAL.read_uid();
				// Gives the UID bytes as hex without dashes. No card or an exception gives "".
				return (uid == null) ? "" : BitConverter.ToString(uid).Replace("-", "");
			}
			catch (Exception)
			{
				return "";
			}
		}

		//IDカードのUID読込（RFID_RD_TIMEOUT秒待つ）　キャンセル・タイムアウトは""
		private string readID()
		{
			string uid = readID_NB();
			if (uid != "")
			{
				return uid;
			}
			frmRfidAalarm frm1 = new frmRfidAalarm();
			frm1.Title = "ＩＤカードをかざして下さい。";
			frm1.Message = RFID_RD_TIMEOUT + "秒以内にＩＤカードをかざして下さい。";
			frm1.BackColor = Color.DarkBlue;
			frm1.Show();
			// The loop ends at 15 counts of icntTout1s. timer_tout1s ticks every 1000 ms, and its
			// ticks are dispatched by the DoEvents in readID_NB.
			icntTout1s = 0;
			timer_tout1s.Start();
			do
			{
				uid = readID_NB();
			} while ((uid == "") && (icntTout1s < RFID_RD_TIMEOUT) && !pflgAppEnd);
			timer_tout1s.Stop();
			frm1.Close();
			frm1.Dispose();
			return uid;
		}

		//ブロック0（版, 最終レコード, 次のレコード, 測定モード）の読込
		private void rd_id_blk0()
		{
			// The byte order is version, last usable record, next write index, measuring mode.
			byte[] buf = get_one_blk_dat(0);
			pbytIdVer = buf[0];
			pbytIdMaxBlock = buf[1];
			pbytIdDatWrIdx = buf[2];
			pbytIdMsrMode = buf[3];
		}

		//IDカードの1ブロック（4バイト）読込　読めない場合は FF FF FF FF
		private byte[] get_one_blk_dat(byte blk)
		{
			try
			{
				serial_start();
				byte[] dat = SERIAL.read_block_data(blk);
				if (dat != null && dat.Length == 4)
				{
					return dat;
				}
			}
			catch (Exception)
			{
			}
			// rd_id_blk0 callers treat all four bytes as 0xFF as "block 0 unreadable".
			return new byte[] { 0xFF, 0xFF, 0xFF, 0xFF };
		}
	#endregion

	#region	中間点呼取込
		private void btnRdChkDat_Click(object sender, EventArgs e)
		{
			psId = readID();
			if (psId == "")
			{
				return;
			}
			psNm = read_mUsr_Nm(psId);

			rd_id_blk0();
			if (pbytIdVer == 0xFF && pbytIdMaxBlock == 0xFF && pbytIdDatWrIdx == 0xFF && pbytIdMsrMode == 0xFF)
			{	//ブロック0 が読めない
				MessageBox.Show("ＩＤカードが読み取れません。", "中間点呼取込", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			pbytIdDatCount = 0;
			flgGPSDatOK = false;
			// Records start at index 7, and each one takes four blocks (index 7 uses blocks 28 to
			// 31). Example: write index 10 with max 63 reads indexes 7, 8 and 9, which is three
			// records.
			for (int idx = 7; idx < pbytIdDatWrIdx && idx <= pbytIdMaxBlock; idx++)
			{
				byte[] b0 = get_one_blk_dat((byte)(4 * idx));
				byte[] b1 = get_one_blk_dat((byte)(4 * idx + 1));
				byte[] b2 = get_one_blk_dat((byte)(4 * idx + 2));
				byte[] b3 = get_one_blk_dat((byte)(4 * idx + 3));
				ID_DAT dat = new ID_DAT();
				dat.bytDatStat = (byte)(((b0[0] & 0xF0) == 0x10) ? 1 : 0);
				dat.sDtTm = Utc4ToJst(b1);
				// The second byte is in thousandths: 75 gives 0.075, which is 検出.
				double alc = b0[1] * 0.001;
				dat.sAlcVal = alc.ToString("0.000");
				dat.sLvl = (alc >= 0.05) ? "検出" : "未検出";
				// Coordinates are in millionths of a degree, and longitude is stored as an offset
				// from 100. Example: 35123456 gives 35.123456, and 39500000 gives 139.500000.
				dat.sIdo = (ToInt32BE(b2) / 1000000.0).ToString("00.000000");
				dat.sKeido = (100 + ToInt32BE(b3) / 1000000.0).ToString("000.000000");
				// One nonzero coordinate in any record is enough to mark GPS data as present.
				if (ToInt32BE(b2) != 0 || ToInt32BE(b3) != 0)
				{
					flgGPSDatOK = true;
				}
				rdIdDat[pbytIdDatCount++] = dat;
			}

			wrExtRsltDb();
			dspRsltView();
			MessageBox.Show(pbytIdDatCount + "件の測定結果を取り込みました。", "中間点呼取込", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		private static int ToInt32BE(byte[] b)
		{
			// The first byte is most significant, and a set top bit gives a negative result.
			return (b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3];
		}

		//UTCの月日時分（BCD）を日本時間の日時へ（年は未来にならない直近の年）
		private static string Utc4ToJst(byte[] b)
		{
			int[] v = new int[4];
			for (int i = 0; i < 4; i++)
			{
				// Each byte is two BCD digits (0x23 gives 23), in the order month, day, hour,
				// minute.
				v[i] = (b[i] >> 4) * 10 + (b[i] & 0x0F);
			}
			DateTime now = DateTime.Now;
			// The first year, going back at most four, whose JST time is not in the future wins.
			// Example: 12/31 20:00 UTC read on 1/2 becomes 1/1 05:00 of the current year. Invalid
			// dates throw and are skipped.
			for (int y = now.Year; y >= now.Year - 4; y--)
			{
				try
				{
					DateTime jst = new DateTime(y, v[0], v[1], v[2], v[3], 0).AddHours(9);
					if (jst <= now)
					{
						return jst.ToString("yyyy/MM/dd HH:mm:ss");
					}
				}
				catch (ArgumentOutOfRangeException)
				{
				}
			}
			// Returned when no year in the range gives a valid, non-future time.
			return "";
		}
	#endregion

	#region	IDカード設定
		private void SetArryFromUsrMst()
		{
			List<string[]> lst = new List<string[]>();
			SQLiteConnection con = new SQLiteConnection(gDbPass);
			// Loads only rows with DelFlg '0', sorted by No, as {No, Nm, Id}.
			SQLiteCommand cmd = new SQLiteCommand("SELECT No, Nm, Id FROM mUsr WHERE DelFlg = '0' ORDER BY No", con);
			con.Open();
			SQLiteDataReader dr = cmd.ExecuteReader();
			while (dr.Read())
			{
				lst.Add(new string[] { dr.GetString(0), dr.GetString(1), dr.GetString(2) });
			}
			dr.Close();
			con.Close();
			pstrUsrMst = lst.ToArray();
		}

		private void SetUsersFromUsrMst()
		{
			cmbUsers.Items.Clear();
			foreach (string[] usr in pstrUsrMst)
			{
				// Items follow pstrUsrMst order, so a combo index matches the array index.
				cmbUsers.Items.Add(usr[0] + "　" + usr[1]);
			}
		}
	#endregion

	#region	共通処理
		//日本時間をUTCへ（yyyy/MM/dd HH:mm:ss）
		private string Jst2Utc4All(string strJst)
		{
			// The offset is fixed at -9 hours, and the input must match the format exactly or
			// ParseExact throws.
			return DateTime.ParseExact(strJst, "yyyy/MM/dd HH:mm:ss", null).AddHours(-9).ToString("yyyy/MM/dd HH:mm:ss");
		}

		//全角英数記号を半角へ
		private string convNarrow(string str)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in str)
			{
				// U+FF01 to U+FF5E minus 0xFEE0 gives ASCII 0x21 to 0x7E (for example, 'Ａ' becomes
				// 'A'). The ideographic space becomes ' '.
				if (c >= '！' && c <= '～')
				{
					sb.Append((char)(c - 0xFEE0));
				}
				else
				{
					sb.Append(c == '　' ? ' ' : c);
				}
			}
			return sb.ToString();
		}

		private void play_sound(int kind)
		{
			// Every kind other than SOUND_ERR plays Exclamation.
			if (kind == SOUND_ERR)
			{
				SystemSounds.Hand.Play();
			}
			else
			{
				SystemSounds.Exclamation.Play();
			}
		}

		private void sound_beep()
		{
			SystemSounds.Beep.Play();
		}

		//警告表示（指定秒数）
		private void disp_alarm(string title, string message, Color color, int sec)
		{
			frmRfidAalarm frm1 = new frmRfidAalarm();
			frm1.Title = title;
			frm1.Message = message;
			frm1.BackColor = color;
			frm1.Show();
			// Blocks the caller for sec seconds while pumping messages, and stops early when the
			// app is ending.
			DateTime dtEnd = DateTime.Now.AddSeconds(sec);
			while (DateTime.Now < dtEnd && !pflgAppEnd)
			{
				Thread.Sleep(20);
				Application.DoEvents();
			}
			frm1.Close();
			frm1.Dispose();
		}

		private void disp_alc_msr_start()
		{
			lblSnsStat.Text = "";
			lblRslt.Text = "";
			lblMsg.Text = "息を吹きかけて下さい。";
		}

		private void disp_alc_msring()
		{
			lblMsg.Text = "測定中";
		}

		private void disp_id_auth_msg()
		{
			lblAuthMsg.Text = "管理者のＩＤカードをかざして下さい。";
		}

		private void disp_id_auth_OK_msg()
		{
			lblAuthMsg.Text = "編集できます。終了するときは[編集終了]を押して下さい。";
		}

		private void disp_id_auth_normal_msg()
		{
			lblAuthMsg.Text = "";
		}

		private void disp_Id_Card_Setting(bool flgOn)
		{
			// One flag switches between the admin-card prompt and the user list.
			lblIdSetMsg.Visible = !flgOn;
			cmbUsers.Visible = flgOn;
		}

		private void disp_rd_chk_dat(bool flgOn)
		{
			// Shows the import button in place of the prompt once flgOn is true.
			lblRdChkMsg.Visible = !flgOn;
			btnRdChkDat.Visible = flgOn;
		}
	#endregion
	}
}
