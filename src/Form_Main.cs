/*
 * Runs one breath-alcohol measurement over a serial link to a sensor unit, checks that the sensor
 * is ready before a measurement or while idle, plots the samples, and lists and stores results in
 * an SQLite database. msr_alc reads the ID card, calls chngSnsLife, waits out warm-up and air
 * cleaning, then starts timer_msr and spins until timer_msr_Tick has filled dblRsltVal or hit a
 * stop condition. Form fields carry the shared state: cnt_samp, cnt_max_upd, cnt_gard and max_val
 * pass samples from the tick handler to msr_alc, flgCalOK passes a background pass to chngSnsLife,
 * and pflgAppEnd stops every loop. The SERIAL rp, wp and dcnt pointers are zeroed with each buffer
 * discard.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Media;
using System.Runtime.InteropServices;
using System.Data.SQLite;

namespace ALCSTKIT
{
	public partial class Form_Main : System.Windows.Forms.Form
	{
		//測定スタート
		private int msr_alc()
		{
			// Returns 0 on success, -1 when no card is read or the end card differs from the start
			// card, 3 when no warm-up reply arrives, -3 when the sensor check fails or the port
			// throws, -4 when air cleaning outlasts timer_tout10s, and -5 on a 255 status reply.
			// The pflgAppEnd exits return the value held at that point, 0.
			int intRet = 0;

			// These counters are read by timer_msr_Tick and by the wait loop below, so they must
			// be zero before timer_msr starts.
			cnt_max_upd = 0;
			cnt_samp = 0;
			max_val = 0;

			st_id = readID_NB();			//（非ブロッキング版）呼出しへ変更(2022/09/27)

			//2020/09/23 avoid rfid error
			for (int i = 0; i < 3; i++)
			{
				// readID_NB returns "" when no card was read, so up to three more quick reads are
				// tried before the operator is prompted.
				if (st_id == "")
				{
					st_id = readID_NB();
				}
			}

			if (st_id == "")
			{
				frmRfidAalarm frm1 = new frmRfidAalarm();
				frm1.Title = "ＩＤカードをかざして下さい。";
				frm1.Message = RFID_RD_TIMEOUT + "秒以内にＩＤカードをかざして下さい。\r\n";
				frm1.Message += "ＩＤカードをかざさないと測定を中断して\r\n次の測定受付状態に戻ります。";
				frm1.BackColor = Color.DarkRed;
				frm1.Show();

				Application.DoEvents();

				// icntTout1s is only reset here; the loop relies on timer_tout1s raising it and
				// ends on a card or after RFID_RD_TIMEOUT counts.
				icntTout1s = 0;
				st_id = "";
				if (false == timer_tout1s.Enabled)
				{
					timer_tout1s.Start();
				}
				do
				{
					st_id = readID_NB();
					Application.DoEvents();
				} while ((st_id == "") && (icntTout1s < RFID_RD_TIMEOUT));
				if (true == timer_tout1s.Enabled)
				{
					timer_tout1s.Stop();
				}

				frm1.Close();
				frm1.Dispose();
				Application.DoEvents();
			}

			if (st_id == "")
			{
				intRet = -1;
				return intRet;
			}


			// Measurement goes ahead only when the card matches psId; any other card gives -1
			// without opening the port.
			if (st_id == psId)	//<2018/08/22>測定者確認OK		
			{
				// chngSnsLife returns true when the sensor fails the check, so a false result is
				// the go-ahead.
				if (true != chngSnsLife())	//<2014/11/25> センサー寿命チェック追加
				{

					//測定開始

					//初期化        
					for (int i = 0; i < MSR_ALC_POINT; i++)
					{
						dblRsltVal[i] = 0.000;   //測定値数の初期化
					}

					disp_alc_msr_start();	//測定開始時の値クリア表示

					//ポート設定(ALCco)
					serial_start();	//endで対

					//受信バッファ初期化
					SERIAL.rcv_buf_discard();
					// Zeroing the read, write and count pointers after the discard keeps
					// anliz_rcv_data from parsing stale bytes.
					SERIAL.rp = 0;			//バッファ読込ポインタ
					SERIAL.wp = 0;			//バッファ書込ポインタ
					SERIAL.dcnt = 0;		//バッファ内有効データ個数

					SERIAL.get_alc_sns_tx();	//warmup状況確認

					System.Threading.Thread.Sleep(ALC_RESP_WAIT);	//返答待ち
					Application.DoEvents();

					// After the first parse, up to ten more parses 25 ms apart wait for a parsed
					// reply with command 0x06. times stays below 10 only if that reply arrived.
					int times = 0;
					int flg_anz = SERIAL.anliz_rcv_data();	//測定機能部からの受信ﾃﾞｨﾀ解析
					for (times = 0; times < 10; times++)	//状態返答中は10回待ち
					{
						if ((flg_anz == 1) && (SERIAL.rcvdat.cmd == 0x06))
						{ break; }

						System.Threading.Thread.Sleep(25);
						Application.DoEvents();

						flg_anz = SERIAL.anliz_rcv_data();	//測定機能部からの受信ﾃﾞｨﾀ解析
					}

					//ｾﾝｻｰ昇温情報取得完了時、補正値を記録する
					if (times < 10)	//[OK]
					{
						// The status byte becomes the divisor used in timer_msr_Tick: 48 or less
						// becomes 255, 49 to 79 is raised to 80, and 80 or more is kept. For
						// example, 60 becomes 80 and 40 becomes 255.
						dblALC_CORCT_VAL = SERIAL.rcvdat.data[0];

						if (dblALC_CORCT_VAL <= 48)
						{
							dblALC_CORCT_VAL = 255;
						}
						else if (dblALC_CORCT_VAL < 80)
						{
							dblALC_CORCT_VAL = 80;
						}
					}
					else
					{
						intRet = 3;
						return intRet;
					}

					sound_beep();

					// The loop repeats while the last parsed reply has command 0x15. It stops once
					// timer_tout10s has raised icntTout10s to 1, and that case returns -4 below.
					icntTout10s = 0;			//2020/07/30
					if (false == timer_tout10s.Enabled)
					{
						timer_tout10s.Start();
					}

					do
					{
						try
						{
							if (pflgAppEnd)
							{
								return intRet;
							}

							System.Threading.Thread.Sleep(ALC_RESP_WAIT);						//返答待ち
							Application.DoEvents();

							int intr = 0;
							// Polls up to ALC_AIR_RFRSH_TIME times, 25 ms apart, for one parsed
							// reply before the buffer is discarded and a new check is sent.
							for (int i = 0; i < ALC_AIR_RFRSH_TIME; i++)
							{
								intr = SERIAL.anliz_rcv_data();	//測定機能部からの受信ﾃﾞｨﾀ解析

								if (intr == 1)
									break;

								System.Threading.Thread.Sleep(25);
								Application.DoEvents();
							}

							//受信ﾊﾞｯﾌｧｸﾘｱ
							SERIAL.rcv_buf_discard();
							SERIAL.rp = 0;			//読込ﾎﾟｲﾝﾀ
							SERIAL.wp = 0;			//書込ﾎﾟｲﾝﾀ
							SERIAL.dcnt = 0;		//受信ﾃﾞ-ﾀ数

							SERIAL.alc_sns_check_tx();//送信ｽﾃｰﾀｽ取得信号

							System.Threading.Thread.Sleep(ALC_RESP_WAIT);						//返答待ち
							Application.DoEvents();
						}
						catch (Exception)
						{
							MessageBox.Show("PALCKITが接続されていません。接続を確認後[ＯＫ]ボタンを押して下さい。", "エラー");
							serial_stop();
							intRet = -3;
							return intRet;
						}

						//温度異常
						if ((SERIAL.anliz_rcv_data() == 1) && (SERIAL.rcvdat.cmd == 0x06) && (SERIAL.rcvdat.data[0] == 255))
						{
							if (timer_tout10s.Enabled)
							{
								timer_tout10s.Stop();
							}
							// A 0x06 reply carrying 255 ends the wait with -5 after stopping the
							// timeout timer.
							intRet = -5;
							return intRet;
						}
					} while ((SERIAL.rcvdat.cmd == 0x15) && (icntTout10s < 1));							//空気清浄中か判定

					if (timer_tout10s.Enabled)
					{
						timer_tout10s.Stop();
					}
					if (icntTout10s >= 1)
					{
						icntTout10s = 0;
						intRet = -4;
						return intRet;
					}

					//<2019/04/25>wake up信号を３回送信
					if (flgWakeup)
					{
						// When flgWakeup is set, three ready-and-check pairs are sent, with the
						// buffer cleared after each pair. The flag is then cleared, so only the
						// next measurement repeats this.
						for (int i = 0; i < 3; i++)
						{
							SERIAL.alc_sns_ready_tx();//送信ｽﾃｰﾀｽ取得信号

							System.Threading.Thread.Sleep(ALC_RESP_WAIT);						//返答待ち

							SERIAL.alc_sns_check_tx();//送信ｽﾃｰﾀｽ取得信号

							System.Threading.Thread.Sleep(ALC_RESP_WAIT);						//返答待ち

							//受信ﾊﾞｯﾌｧｸﾘｱ
							SERIAL.rcv_buf_discard();
							SERIAL.rp = 0;			//読込ﾎﾟｲﾝﾀ
							SERIAL.wp = 0;			//書込ﾎﾟｲﾝﾀ
							SERIAL.dcnt = 0;		//受信ﾃﾞ-ﾀ数
						}
					flgWakeup = false;
					}

					//表示(空気清浄：終了⇒測定中)
					//表示(測定値進捗度・ｸﾞﾗﾌ表示)
					//送信ｽﾃｰﾀｽ取得
					icntTout10s = 0;			//2020/07/30
					disp_alc_msring();

					if (false == timer_msr.Enabled)
					{
						timer_msr.Start();	//送信ｽﾃｰﾀｽ取得信号を送信し測定値を取得する
					}

					//グラフ表示
					draw_result_graph();

					sound_beep();

					//測定値を53回取得できるか、最大値が40回更新されなかった場合抜ける
					try
					{
						// cnt_gard gives at most about 150 ticks, since each parsed reply lowers
						// it by one. The loop ends at MSR_ALC_POINT samples, at 40 samples that
						// did not raise max_val, or at a guard of 1. Application.DoEvents keeps
						// window messages moving while it spins.
						cnt_gard = 150;
						while ((cnt_samp < MSR_ALC_POINT) && (cnt_max_upd < 40))
						{
							if (cnt_gard <= 1)
							{
								break;
							}

							Application.DoEvents();

							if (pflgAppEnd)
							{
								if (timer_msr.Enabled)
								{
									timer_msr.Stop();
								}
								return intRet;
							}
						}
					}
					catch (Exception e)
					{ 
						// The error form stays up until icntTout1s reaches 5, and then result
						// handling continues with whatever samples were taken.
						icntTout1s = 0;
						if (false == timer_tout1s.Enabled)
						{
							timer_tout1s.Start();
						}

						frmRfidAalarm frm1 = new frmRfidAalarm();
						frm1.Title = "測定エラー";
						frm1.Message = "\r\n測定中にエラーが発生しました。";
						frm1.Message += "\r\n " + e.Message;
						frm1.BackColor = Color.DarkRed;
						frm1.Show();

						Application.DoEvents();

						while(icntTout1s < 5)
						{
							Application.DoEvents();
						}

						if (true == timer_tout1s.Enabled)
						{
							timer_tout1s.Stop();
						}
						icntTout1s = 0;
						frm1.Close();
						frm1.Dispose();
						Application.DoEvents();
					}
					

					if (timer_msr.Enabled)
					{
						timer_msr.Stop();
					}


					// If the last reply carried 255 and no sample was ever positive, max_val is
					// forced to 9.999 and a sensor reset is flagged.
					if (SERIAL.rcvdat.data[0] == 255 && max_val == 0)
					{
						max_val = 9.999;
						pflgSnsReset = true;
						MessageBox.Show("温度異常を検出しました。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}

					// A zero maximum is normally raised to 0.001 so it can be told apart from no
					// reading. Only when flgInvalidJudgment and flgMukouOn are both set does it
					// stay 0, and a reset is still flagged.
					if (flgInvalidJudgment)
					{
						if (false == flgMukouOn)
						{
							if (max_val == 0)
							{
								max_val = 0.001;
								pflgSnsReset = true;
							}
						}
						else if (max_val == 0)
						{
							pflgSnsReset = true;
						}
					}
					else if (max_val == 0)
					{
						max_val = 0.001;
						pflgSnsReset = true;
					}


					//作業者を読み取りアルコール測定結果を記録する		
					ed_id = readID_NB();	//（非ブロッキング版）呼出しへ変更(2022/09/27)

					//<2018/08/22>作業者ＩＤが未読取りの場合、読み取りを促す表示を行い15秒間待つ
					if (ed_id == "" && psMode != "1")
					{
						// After the measurement the card is read again. When psMode is "1", no
						// second attempt or prompt is made, so ed_id may stay "" and the result
						// becomes -1.
						ed_id = readID_NB();	//（非ブロッキング版）呼出しへ変更(2022/09/27)

						if (ed_id == "" && psMode != "1")
						{ 
							frmRfidAalarm frm1 = new frmRfidAalarm();
							frm1.Title = "ＩＤカードをかざして下さい。";
							frm1.Message = RFID_RD_TIMEOUT + "秒以内にＩＤカードをかざして下さい。\r\n";
							frm1.Message += "ＩＤカードをかざさないと測定を中断して\r\n次の測定受付状態に戻ります。";
							frm1.BackColor = Color.DarkRed;
							frm1.Show();

							Application.DoEvents();

							icntTout1s = 0;
							ed_id = "";
							if (false == timer_tout1s.Enabled)
							{
								timer_tout1s.Start();
							}
							do
							{
								ed_id = readID_NB();	//（非ブロッキング版）呼出しへ変更(2022/09/27)
								Application.DoEvents();
							} while ((ed_id == "") && (icntTout1s < RFID_RD_TIMEOUT));
							if (true == timer_tout1s.Enabled)
							{
								timer_tout1s.Stop();
							}

							frm1.Close();
							frm1.Dispose();
							Application.DoEvents();
						}
					}

					// st_id is non-empty here, so an empty ed_id can never match and the result is
					// -1.
					if (st_id == ed_id) //<2018/08/22>測定者と作業者が同じ場合、読取時間外の対策
					{
						intRet = 0;	//正常終了
					}
					else
					{
						intRet = -1;//作業者読み取りなし
					}
				}
				else
				{
					intRet = -3;
				}
			}
			else
			{
				intRet = -1;//測定者読み取りなし
			}

			serial_stop();//endが対応

			return intRet;
		}

		/// <summary>
		/// Returns true when the sensor is not ready. A prior passing background check (flgCalOK)
		/// skips the serial test. Otherwise it runs rounds of ALC_SNS_LIFE_CHK_CNT ready queries
		/// until a round passes or the total replies reach intSnsLifeChkCnt. A round passes when
		/// nonzero status replies, as a percentage of replies, do not exceed intALC_SNS_LIFE_THRSH;
		/// for example, 3 nonzero out of 20 is 15%, which passes a threshold of 20.
		/// </summary>
		private bool chngSnsLife()
		{
			bool flgNg = true;
			int i = 0, j = 0, k = 0, l ;
			double dblCount_T_S = 0;
			double dblCount_S = 0;
			double dblCount_R = 0;
			double dblCount_Rcv = 0;
			double dblCount_R_Total = 0;
			string SnsStatus = "";
			string SnsStatusCnt = "";

			intPrevResetCnt = 0;

			if(appConfig.Log == "1")
			{
				// The log writer is opened only when Log is "1", and every later write and the
				// close at the end check the same setting.
				sw_cal = File.AppendText(Path.Combine(".", "log", "cal.log"));
				try
				{
					DateTime dtmDate = DateTime.Now;
					sw_cal.WriteLine(dtmDate.ToString() + " キャリブレーション開始 : " + st_id);
					sw_cal.WriteLine(dtmDate.ToString() + " 閾値 : " + intALC_SNS_LIFE_THRSH);
				}
				catch (Exception)
				{
					play_sound(SOUND_ERR);
					disp_alarm("【エラー】", ("ログファイルへの書込みでエラーが発生しました。"), Color.Red, 3);
				}
			}

			//2020/10/21 オートキャリブレーション処理追加
			try
			{ 
				if (flgCalOK)
				{
					progBarNoudo.Visible = true;
					progBarNoudo.Minimum = 0;
					progBarNoudo.Maximum = ALC_SNS_LIFE_CHK_CNT;
					progBarNoudo.Value = ALC_SNS_LIFE_CHK_CNT;
					Refresh();
					flgNg = false;
				}
				else
				{
					serial_start();

					progBarNoudo.Visible = true;
					progBarNoudo.Minimum = 0;
					progBarNoudo.Maximum = ALC_SNS_LIFE_CHK_CNT;
					progBarNoudo.Value = 10;

					while (flgNg && dblCount_R_Total < intSnsLifeChkCnt)			//<2014/11/25>
					{
						dblCount_T_S = 0;
						dblCount_S = 0;
						dblCount_R = 0;
						dblCount_Rcv = 0;

						// A reset is sent each time the running reply total passes another
						// intALC_SNS_RST_INTERVAL. With an interval of 100, resets go out at
						// totals 100, 200 and so on.
						k = intPrevResetCnt + intALC_SNS_RST_INTERVAL;
						if (dblCount_R_Total >= k)
						{
							SERIAL.alc_sns_reset_tx();//センサリセット
							intPrevResetCnt = k;
						}

						if(pflgAppEnd)
						{
							return flgNg;
						}

						for (i = 0; i < ALC_SNS_LIFE_CHK_CNT; i++)
						{
							SERIAL.alc_sns_ready_tx();//送信ｽﾃｰﾀｽ取得信号
							if (SERIAL.pbo_serialport_dead)//2018/06/04 リセット原因特定のために追加
							{
								pflgAppEnd = true;
								return flgNg;
							}

							System.Threading.Thread.Sleep(ALC_RESP_WAIT);						//返答待ち
							Application.DoEvents();

							j = 0;
							for (l = 0; l < ALC_AIR_RFRSH_TIME; l++)
							{
								j = SERIAL.anliz_rcv_data();		//測定機能部からの受信ﾃﾞｨﾀ解析
								if (j == 1)
									break;

								System.Threading.Thread.Sleep(25);
								Application.DoEvents();
							}

							//応答あり
							if (j == 1)
							{
								dblCount_Rcv++;
								dblCount_R_Total++;

								if (SERIAL.rcvdat.cmd == 0x06)
								{
									// l, the loop index above, is reused to hold the status byte.
									// The switch reads it in hex, so 17 formats as "11" and counts
									// toward both T and S.
									l = SERIAL.rcvdat.data[0];
									if (l == 0)
									{
										SnsStatus = "-/-";
									}
									else
									{
										// dblCount_R counts every nonzero status and is the
										// numerator of the pass ratio.
										dblCount_R++;

										switch (l.ToString("X").Trim())
										{
											case "1":
												SnsStatus = "-/S";
												dblCount_S++;
												break;

											case "11":
												SnsStatus = "T/S";
												dblCount_T_S++;
												dblCount_S++;
												break;

											case "10":
												SnsStatus = "T/-";
												dblCount_T_S++;
												break;

											case "0":
												SnsStatus = "-/-";
												break;

											default:
												SnsStatus = "?/?";
												dblCount_T_S++;
												dblCount_S++;
												break;
										}
									}

									if (flgDspSnsStat == true)
									{
										SnsStatusCnt = " (" + dblCount_T_S + "/" + dblCount_S + ")";
										lblSnsStat.Text =SnsStatus + SnsStatusCnt + " (" + dblCount_Rcv + "/" + dblCount_R_Total + ")";
									}
								}
							}
							//応答なし
							else
							{
								//受信ﾊﾞｯﾌｧｸﾘｱ
								SERIAL.rcv_buf_discard();
								SERIAL.rp = 0;			//読込ﾎﾟｲﾝﾀ
								SERIAL.wp = 0;			//書込ﾎﾟｲﾝﾀ
								SERIAL.dcnt = 0;		//受信ﾃﾞ-ﾀ数
							}

							Application.DoEvents();

							if (SERIAL.pbo_serialport_dead)//2018/06/04 リセット原因特定のために追加
							{
								pflgAppEnd = true;
								return flgNg;
							}
						}

						//センサー寿命判定
						if (dblCount_Rcv == 0 || (dblCount_R / dblCount_Rcv) * 100 > intALC_SNS_LIFE_THRSH)	//応答なしは不合格
						{
							// A round with no replies always fails.
							flgNg = true;
						}
						else
						{
							flgNg = false;
						}
						lblSnsStat.Text = (ALC_SNS_LIFE_CHK_CNT - dblCount_R) + "/" + dblCount_Rcv + " (" + dblCount_R_Total + ")";
						// The bar shows ALC_SNS_LIFE_CHK_CNT minus the nonzero percentage, with 10
						// as its lowest value. With a count of 50 and 12% nonzero, it shows 38.
						progBarNoudo.Value = ALC_SNS_LIFE_CHK_CNT - (int)(dblCount_R / dblCount_Rcv * 100);
						if(progBarNoudo.Value <= 10)
						{
							progBarNoudo.Value = 10;
						}
						if(appConfig.Log == "1")
						{
							DateTime dtmDate = DateTime.Now;
							sw_cal.WriteLine(dtmDate.ToString() + " " + lblSnsStat.Text + " " + SnsStatusCnt);
						}
					}

					if(!flgNg)
					{
						if(appConfig.Log == "1")
						{
							DateTime dtmDate = DateTime.Now;
							sw_cal.WriteLine(dtmDate.ToString() + " キャリブレーション成功");
						}
						progBarNoudo.Value = ALC_SNS_LIFE_CHK_CNT;
						Refresh();
					}
					else
					{
						if(appConfig.Log == "1")
						{
							DateTime dtmDate = DateTime.Now;
							sw_cal.WriteLine(dtmDate.ToString() + " キャリブレーション失敗\r\n");
						}
					}

					serial_stop();
				}
			}
			catch (Exception)
			{
				// On a port exception the message is shown and the last flgNg value is returned.
				MessageBox.Show("PALCKITが接続されていません。接続を確認後[ＯＫ]ボタンを押して下さい。", "エラー");
			}
			lblSnsStat.Text = "";
			if(appConfig.Log == "1")
			{
				sw_cal.Close();
				sw_cal.Dispose();
			}
			return flgNg;
		}

		//2020/10/23 待機中バックグラウンドでキャリブレーションを行う処理追加
		private void bg_chngSnsLife()
		{

			// Runs the readiness check while idle. Here dblCount_R counts replies and dblCount_S
			// counts nonzero 0x06 statuses, so the ratio is S over R. A pass sets flgCalOK, shows
			// ".", and restarts timer_cal from zero; a fail clears flgCalOK and shows "_".
			// flgInBgCal is true while it runs.
			bool flgNg = true;
			int i = 0;
			double dblCount_S = 0;
			double dblCount_R = 0;
			double dblCount_R_Total = 0;

			intPrevResetCnt = 0;

			lblSnsStat.Text = "CAL";

			flgInBgCal = true;

			try
			{
				
				serial_start();

				while (flgNg && dblCount_R_Total < intSnsLifeChkCnt)			//<2014/11/25> センサー寿命チェック追加
				{
					// A card read here is kept in p_read_uid and ends the background pass at once.
					p_read_uid = readID_NB();	
					if (p_read_uid != "")
					{
						return;
					}

					if (pflgAppEnd)
					{
						return;
					}


					dblCount_S = 0;
					dblCount_R = 0;

					i = intPrevResetCnt + intALC_SNS_RST_INTERVAL;
					if (dblCount_R_Total >= i)
					{
						SERIAL.alc_sns_reset_tx();//センサリセット
						intPrevResetCnt = i;
					}

					if(pflgAppEnd)
					{
						return;
					}

					for (i = 0; i < ALC_SNS_LIFE_CHK_CNT; i++)
					{
						// The port is opened before every query, and a dead port sets pflgAppEnd.
						SERIAL.serialport_open();
						if (SERIAL.pbo_serialport_dead)
						{
							pflgAppEnd = true;
							return;
						}

						SERIAL.alc_sns_ready_tx();//送信ｽﾃｰﾀｽ取得信号
						if (SERIAL.pbo_serialport_dead)//2018/06/04 リセット原因特定のために追加
						{
							pflgAppEnd = true;
							return;
						}

						System.Threading.Thread.Sleep(ALC_RESP_WAIT);						//返答待ち
						Application.DoEvents();

						int j = 0;
						for (int k = 0; k < 10; k++)
						{
							j = SERIAL.anliz_rcv_data();		//測定機能部からの受信ﾃﾞｨﾀ解析
							if (j == 1)
								break;

							System.Threading.Thread.Sleep(25);
							Application.DoEvents();
						}

						//応答あり
						if (j == 1)
						{
							dblCount_R++;

							if (SERIAL.rcvdat.cmd == 0x06 && SERIAL.rcvdat.data[0] != 0 )
							{
								dblCount_S++;
							}
						}


						if (SERIAL.pbo_serialport_dead)//2018/06/04 リセット原因特定のために追加
						{
							pflgAppEnd = true;
							return;
						}
						// The card is checked on even query indexes, which is every other query,
						// so a waiting operator interrupts within a round.
						if (i % 2 == 0)
						{
							p_read_uid = readID_NB();	//早目の打切りに変更（投入直前では影響ないので）
							if (p_read_uid != "")
							{
								lblSnsStat.Text = "";
								return;
							}
						}
						if (pflgAppEnd)
						{
							lblSnsStat.Text = "";
							return;
						}
					}

					//センサー寿命判定
					if (dblCount_R == 0 || (dblCount_S / dblCount_R) * 100 > intALC_SNS_LIFE_THRSH)	//応答なしは不合格
					{
						flgNg = true;
						flgCalOK = false;
						lblSnsStat.Text = "_";
					}
					else
					{
						flgNg = false;
						flgCalOK = true;
						lblSnsStat.Text = ".";

						// Stopping and then starting timer_cal resets icntToutCal, so the pass is
						// held for a full period from this moment.
						if (timer_cal.Enabled)
						{
							timer_cal.Stop();
						}

						//判定OKを保持する時間を再設定
						if (false == timer_cal.Enabled)
						{
							icntToutCal = 0;
							timer_cal.Start();
						}
					}
 
					// The total adds each round's replies; rounds continue while failing until it
					// reaches intSnsLifeChkCnt.
					dblCount_R_Total += dblCount_R;
				}
				serial_stop();
			}
			catch (Exception)
			{
				MessageBox.Show("PALCKITが接続されていません。接続を確認後[ＯＫ]ボタンを押して下さい。", "エラー");
				pflgAppEnd = true;
			}

			//終了
			if (flgCalOK)
			{
				lblSnsStat.Text = ".";
			}
			else
			{
				lblSnsStat.Text = "_";
			}

			flgInBgCal = false;
		}

		//	コンソールモニタ用
		private void timer_msr_Tick(object sender, EventArgs e)
		{

			// Each tick sends one status check and parses one reply. A parsed reply adds one
			// sample at cnt_samp, adds one chart point, raises cnt_samp and lowers cnt_gard. The
			// timer stops itself on the same three limits msr_alc waits on, and ticks with no
			// parsed reply change nothing.
			try
			{
				//１・全測定値が取れた
				//２・測定値の入力回数が制限を超えている
				//を判定する

				//ｽﾃｰﾀｽ確認信号の送信
				SERIAL.alc_sns_check_tx();

				System.Threading.Thread.Sleep(ALC_RESP_WAIT);	//返答待ち
				Application.DoEvents();

				int flg_ret = SERIAL.anliz_rcv_data();		//測定機能部からの受信ﾃﾞｨﾀ解析
				if (flg_ret == 1)
				{
					//測定値ｾｯﾄ
					if (SERIAL.rcvdat.cmd == 0x06)
					{
						if (SERIAL.rcvdat.data[0] != 0xff)
						{
							if (SERIAL.rcvdat.data[0] >= 0)
							{
								// A sample is the raw byte divided by the warm-up divisor, then
								// scaled by 0.4. For example, a byte of 160 with a divisor of 80
								// gives 2 × 0.4 = 0.8.
								dblRsltVal[cnt_samp] = (SERIAL.rcvdat.data[0] / dblALC_CORCT_VAL) * 0.4;
							}
							else
							{
								dblRsltVal[cnt_samp] = 0.0000;
							}

							// cnt_max_upd counts every sample that does not exceed the maximum and
							// is never reset, so the 40 need not be consecutive. A 0xff reply
							// leaves the slot at its cleared 0.
							if (dblRsltVal[cnt_samp] > max_val)
							{
								max_val = dblRsltVal[cnt_samp];
							}
							else
							{
								//DB更新タイミング用に追加
								cnt_max_upd++;
							}
						}
					}
					else
                    {
						dblRsltVal[cnt_samp] = 0.0000;
                    }

					// Values under 0.05 are plotted at a tenth of their size (0.04 plots as
					// 0.004). dblRsltVal keeps the unscaled value.
					if (dblRsltVal[cnt_samp] < 0.05)
					{
						chartResult.Series["Series1"].Points.AddY(dblRsltVal[cnt_samp] * 0.1);
					}
					else
					{
						chartResult.Series["Series1"].Points.AddY(dblRsltVal[cnt_samp]);
					}

					cnt_samp++;
					cnt_gard--;

					if ((cnt_samp >= MSR_ALC_POINT) || (cnt_max_upd >= 40) || (cnt_gard <= 1))
					{
						if (timer_msr.Enabled)
						{
							timer_msr.Stop();
						}
					}
				}
			}
			catch (Exception msr_err)
			{
				if (timer_msr.Enabled)
				{
					timer_msr.Stop();
				}
				MessageBox.Show("アルコール濃度測定でエラーが発生しました。(timer_msr_Tick)\r\n" + msr_err.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		/// <summary>
		/// Rebuilds dgvResult from vRsltEx, newest first. Fields 0 to 6 fill the first seven
		/// columns, and fields 14 and 15 fill the coordinates. Field 13 is a flag: with
		/// chkDispExtDat checked, every row is shown, flags 1 and 2 are cyan and flag 9 is gray.
		/// Otherwise rows with flag 9 or a null flag are skipped.
		/// </summary>
		private void dspRsltView()
		{
			limtCnt = 0;
			int dgvIndx = 0;

			//dgvResult初期化
			dgvResult.Rows.Clear();
			dgvResult.Columns.Clear();
			dgvResult.DefaultCellStyle.BackColor = Color.White;

			//表示 2016/02/04 順番並び替え
			dgvResult.ColumnCount = 9;
			dgvResult.Columns[0].Name = "測定日時";
			dgvResult.Columns[1].Name = "社員番号";
			dgvResult.Columns[2].Name = "氏　名";
			dgvResult.Columns[3].Name = "ｱﾙｺｰﾙ濃度";
			dgvResult.Columns[4].Name = "判　定";
			dgvResult.Columns[5].Name = "ﾖﾐｶﾞﾅ";
			dgvResult.Columns[6].Name = "部門";
			dgvResult.Columns[7].Name = "北緯";
			dgvResult.Columns[8].Name = "東経";
			dgvResult.Columns[0].Width = 130;
			dgvResult.Columns[1].Width = 40;
			dgvResult.Columns[2].Width = 105;
			dgvResult.Columns[3].Width = 110;
			dgvResult.Columns[4].Width = 80;
			dgvResult.Columns[5].Width = 90;
			dgvResult.Columns[6].Width = 50;
			dgvResult.Columns[7].Width = 80;
			dgvResult.Columns[8].Width = 80;
			for (int intIdxC = 0; intIdxC < dgvResult.ColumnCount; intIdxC++)
			{
				dgvResult.Columns[intIdxC].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
				dgvResult.Columns[intIdxC].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			}
			dgvResult.RowHeadersVisible = false;
			
			//データベース接続
			SQLiteConnection cn = new SQLiteConnection(gDbPass);
			//Query文準備 //2016/02/04 順番並び替え & フラグが9のものは表示しないよう変更
			string szSql = "SELECT * FROM vRsltEx ORDER BY DtTm DESC";
			SQLiteCommand cmd = new SQLiteCommand(szSql, cn);
			//接続を開く
			cn.Open();

			try
			{
				SQLiteDataReader dr = cmd.ExecuteReader();

				// Only added rows raise limtCnt, so reading stops after 1000 displayed rows,
				// however many are skipped.
				while (dr.Read() && (limtCnt < 1000))	//2018/05/14	1000件以下の時と1001件以上で表示速度差が顕著に現れるため、1000件に制限を変更
				{
					string[] rsltSet = new string[dgvResult.ColumnCount];

					//測定値取得
					for (int i = 0; i < 7; i++)
					{
						if (dr.IsDBNull(i))
						{
							rsltSet[i] = "";
						}
						else if (i == 3)
						{
							//ALC-KITはalc_valに小数値で補正後の値が入っています
							if (dr.GetString(i) == "未検出" || dr.GetString(i) == "<0.05" || dr.GetString(i) == "-.---" || dr.GetString(i) == "-")
							{
								rsltSet[i] = dr.GetString(i);
							}
							else
							{
								// Numeric strings are shown with three decimals, so "0.15" becomes
								// "0.150". The listed marker strings pass through unchanged.
								rsltSet[i] = double.Parse(dr.GetString(i)).ToString("0.000");
							}
						}
						else
						{
							rsltSet[i] = dr.GetString(i);
						}
					}
					if (dr.IsDBNull(14))
					{
						rsltSet[7] = "";
					}
					else
					{
						rsltSet[7] = dr.GetString(14);
					}
					if (dr.IsDBNull(15))
					{
						rsltSet[8] = "";
					}
					else
					{
						rsltSet[8] = dr.GetString(15);
					}

					//表示 2016/03/24 表示選択時は3、それ以外9で非表示用のフラグが見つかったら何もしない
					//2016/03/24 判定を見ることでチェック未入力の項目まで再表示するため以下条件に変更
					if (chkDispExtDat.Checked == true)
					{
						// CurrentCell is moved to each new row so CurrentRow can be colored.
						dgvResult.Rows.Add(rsltSet);
						limtCnt += 1;

						//00:05 2020/08/27 cursol position
						dgvResult.CurrentCell = dgvResult[0, dgvIndx++];

						//カーソル行の背景色変更 2016/11/22
						if (!dr.IsDBNull(13))
						{
							if (dr.GetString(13) == "1" || dr.GetString(13) == "2")
							{
								dgvResult.CurrentRow.DefaultCellStyle.BackColor = Color.Cyan;
							}
						}
						if (!dr.IsDBNull(13))
						{
							if (dr.GetString(13) == "9")
							{
								dgvResult.CurrentRow.DefaultCellStyle.BackColor = Color.Gray;
							}
						}
					}
					else
					{
						if (!dr.IsDBNull(13))
						{
							if (dr.GetString(13) != "9")
							{
								dgvResult.Rows.Add(rsltSet);
								limtCnt += 1;

								//00:05 2020/08/27 cursol position
								dgvResult.CurrentCell = dgvResult[0, dgvIndx++];

								//カーソル行の背景色変更 2016/11/22
								if (!dr.IsDBNull(13))
								{
									if (dr.GetString(13) == "1" || dr.GetString(13) == "2")
									{
										dgvResult.CurrentRow.DefaultCellStyle.BackColor = Color.Cyan;
									}
								}
							}
						}
					}
				}

				//生成した構造のクローズ処理
				dr.Close();
			}
			catch (Exception s)
			{
				// Read errors only go to the console, and rows already added stay in the grid.
				System.Console.Write(s.Message);
			}

			//初期データ表示時、アクティブ位置を最上段に移動する
			if (dgvResult.RowCount > 0)
			{
				// Returns the cursor to the top row after the per-row moves.
				dgvResult.CurrentCell = dgvResult[0, 0];
			}

			cn.Close();
			cn.Dispose();
		}

		private void draw_result_graph()
		{
			// Clears the series before timer_msr_Tick starts adding points and fixes the Y axis
			// maximum at 0.4.
			chartResult.Visible = true;

			//既存データ消去
			chartResult.Series["Series1"].Points.Clear();

			//ルールの表示・非表示（Y軸補助線・凡例）
			chartResult.Legends[0].Enabled = false;

			//チャートの種類の設定
			chartResult.Series["Series1"].ChartType = SeriesChartType.Line;
			chartResult.Series["Series1"].IsValueShownAsLabel = false;

			//補助目盛値設定
			chartResult.ChartAreas["ChartArea1"].AxisY.Maximum = 0.4;
		}


		#region 結果テーブル書き込み関数（2016/03/16 非同期処理追加処理）
		//結果テーブル書込み
		private bool wrRsltDb()
		{
			// Inserts one dRslt row from the ps fields inside an explicit BEGIN and COMMIT,
			// storing a null field as "". flgInput is '9' when flgProcMode is 3 and '0' otherwise.
			// dspRsltView hides '9' rows unless chkDispExtDat is checked. Returns false after
			// showing a message on any error.
			bool ret = true;

			SQLiteConnection cn = new SQLiteConnection(gDbPass);

			try
			{
				cn.Open();
				SQLiteCommand cmd = new SQLiteCommand("BEGIN", cn);
				cmd.ExecuteNonQuery();

				string szSql = "INSERT INTO dRslt (Id, DtTm, AlcVal, Lvl, Opt, flgInput) ";

				//【UI優先】回答待ち時間を考慮し次の測定受付状態を優先表示するために非同期処理にしていたが　他のプロセスで使用中(Lockエラー)が発生しケース　
				//　   測定履歴へ書込みが行われない時があった
				//【DB優先】 測定番号見直し及びDB記録優先のため処理順を見直し
				//ただし回答待ち時間60秒経過しているのでUI優先にしても問題ない（DIであればなおさら。最後に出る赤いブザー音が回答待ち中に出る。
				if (flgProcMode == 3)
				{
					szSql += "VALUES (@Id, @DtTm, @AlcVal, @Lvl, @Opt, '9')";
				}
				else
				{
					szSql += "VALUES (@Id, @DtTm, @AlcVal, @Lvl, @Opt, '0')";
				}
				cmd = new SQLiteCommand(szSql, cn);
				cmd.Parameters.AddWithValue("@Id", psId ?? "");
				cmd.Parameters.AddWithValue("@DtTm", psDtTm ?? "");
				cmd.Parameters.AddWithValue("@AlcVal", psAlcVal ?? "");
				cmd.Parameters.AddWithValue("@Lvl", psLvl ?? "");
				cmd.Parameters.AddWithValue("@Opt", psOpt ?? "");
				cmd.ExecuteNonQuery();

				cmd = new SQLiteCommand("COMMIT", cn);
				cmd.ExecuteNonQuery();

				cn.Close();
			}
			catch (Exception)
			{
				// AutoCommit is false only while the BEGIN is open, so the rollback runs only when
				// the transaction was started but not committed, releasing the database.
				if (cn.State == System.Data.ConnectionState.Open && !cn.AutoCommit)
				{	//開始したトランザクションを破棄し、データベースを解放する
					new SQLiteCommand("ROLLBACK", cn).ExecuteNonQuery();
				}
				cn.Close();
				MessageBox.Show("記録時にエラーが発生しました。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Hand);

				ret = false;
			}

			return ret;
		}
		#endregion
	}
}
