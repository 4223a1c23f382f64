/*
 * Stores breath-test results and attendance entries in a SQLite database, writes a result record
 * onto an ID card over the serial link, and runs maintenance of the user master table in a
 * DataGridView. Each database method opens its own connection from gDbPass. The grid view keeps
 * its data adapter and data set in the shared fields datadpt and ds, so that btnEdit_Click can
 * later push the edited rows back through the same adapter. btnEdit_Click works as a two-state
 * toggle driven by the button text. Starting an edit needs an authorised ID card unless no user
 * has authority yet. Ending an edit validates and normalises every row, then saves all rows in one
 * transaction.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace ALCSTKIT
{
    /// <summary>
    /// メインフォーム
    /// </summary>
    public partial class Form_Main : Form
    {
        #region [　メソッド定義　]

        /// <summary>
        /// 測定結果を結果リストへ記録
        /// </summary>
        /// <returns></returns>
        private bool wrExtRsltDb()
        {
            // Starts true and becomes false if the database cannot be opened or if any single row
            // fails to insert.
            bool func_ret = true;
            //
            string err_dat = "";

            SQLiteConnection con = new SQLiteConnection(gDbPass);
            try
            {
                con.Open();

                // Only the first pbytIdDatCount entries are scanned, and only those whose
                // bytDatStat is 1 are recorded. Entries with any other status are skipped
                // silently.
                for (int i = 0; i < pbytIdDatCount; i++)
                {
                    if (rdIdDat[i].bytDatStat == 1)
                    {
                        try
                        {
                            // The latitude and longitude sentinels are blanked in the rdIdDat
                            // array itself, so the change stays in place after this method
                            // returns.
                            if (rdIdDat[i].sIdo == "00.000000")
                            {
                                rdIdDat[i].sIdo = "";
                            }
                            if (rdIdDat[i].sKeido == "100.000000")
                            {
                                rdIdDat[i].sKeido = "";
                            }
                            // This check runs after the sentinel check, so when GPS data is not OK
                            // the dash placeholders replace any real or blanked coordinates.
                            if (flgGPSDatOK == false)
                            {
                                rdIdDat[i].sIdo = " --.------";
                                rdIdDat[i].sKeido = "---.------";
                            }

                            //エラー記録用データ
                            err_dat = "'" + psNm + "','" + psId + "','" + rdIdDat[i].sDtTm + "','"
                                                      + rdIdDat[i].sAlcVal + "','" + rdIdDat[i].sLvl + "','" + psOpt + "','"
                                                      + 1 + "','"
                                                      + string.Format("{0:00.000000}", rdIdDat[i].sIdo) + "','"
                                                      + string.Format("{0:000.000000}", rdIdDat[i].sKeido) + "','";
                            // The error line starts with psNm, which the insert does not use. It
                            // then carries the same values in the same order as the insert
                            // parameters, each one single-quoted and comma-separated, so a row
                            // that failed can be rebuilt from the CSV file.
                            err_dat += rdIdDat[i].sDtTm + "','F'";

                            //データベースの設定
                            string strInsert = "INSERT INTO dRslt (Id, DtTm, AlcVal, Lvl, Opt, flgInput, GpsDatLat, GpsDatLng, GpsDtTm, LandMk) ";
                            // The column list and the placeholder list must stay in the same order
                            // and have the same length. Columns of dRslt that are not named here
                            // get their table defaults.
                            strInsert += "VALUES (@Id, @DtTm, @AlcVal, @Lvl, @Opt, @flgInput, @GpsDatLat, @GpsDatLng, @GpsDtTm, @LandMk)";

                            // No transaction is used, so each row commits on its own. Rows
                            // inserted before a failing row stay in dRslt even though the method
                            // returns false.
                            SQLiteCommand cmd = new SQLiteCommand(strInsert, con);
                            // The null-coalescing operator sends an empty string in place of null,
                            // so these columns never receive NULL from this path.
                            cmd.Parameters.AddWithValue("@Id", psId ?? "");
                            cmd.Parameters.AddWithValue("@DtTm", rdIdDat[i].sDtTm ?? "");
                            cmd.Parameters.AddWithValue("@AlcVal", rdIdDat[i].sAlcVal ?? "");
                            cmd.Parameters.AddWithValue("@Lvl", rdIdDat[i].sLvl ?? "");
                            cmd.Parameters.AddWithValue("@Opt", psOpt ?? "");
                            // flgInput is always "1" and LandMk is always "F" on this path.
                            // GpsDtTm reuses the measurement time instead of a separate GPS time.
                            cmd.Parameters.AddWithValue("@flgInput", "1");
                            // sIdo and sKeido are strings, so the numeric pattern has no effect
                            // and the stored text is exactly the value prepared above, for example
                            // " --.------".
                            cmd.Parameters.AddWithValue("@GpsDatLat", string.Format("{0:00.000000}", rdIdDat[i].sIdo));
                            cmd.Parameters.AddWithValue("@GpsDatLng", string.Format("{0:000.000000}", rdIdDat[i].sKeido));
                            cmd.Parameters.AddWithValue("@GpsDtTm", rdIdDat[i].sDtTm ?? "");
                            cmd.Parameters.AddWithValue("@LandMk", "F");
                            cmd.ExecuteNonQuery();
                        }
                        catch (System.Exception)
                        {
                            //エラーデータの記録
                            wr_err_dat(err_dat);
                            // The loop goes on to the next entry, so one bad row does not stop the
                            // rest from being recorded.
                            func_ret = false;
                        }
                    }
                }
                // This line is reached only when the loop finishes. An exception from Open or from
                // outside the inner try goes to the outer catch instead.
                con.Close();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("データベースのオープンでエラーが発生しました。\r\n" + ex.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                func_ret = false;
            }
            return func_ret;
        }

        /// <summary>
        /// 結果保存エラー時の記録
        /// </summary>
        /// <param name="strDat"></param>
        private void wr_err_dat(string strDat)
        {
            // The folder is resolved against the executable's startup directory, not the current
            // working directory, so the log location does not depend on how the program was
            // launched.
            string strPath = Path.Combine(Application.StartupPath, "Err", "ErrDat.csv");
            if (!System.IO.Directory.Exists(Path.Combine(Application.StartupPath, "Err")))
            {
                System.IO.Directory.CreateDirectory(Path.Combine(Application.StartupPath, "Err"));
            }
            // FileMode.Append creates the file if it is missing and positions at its end, so each
            // failed row adds one line. Text is written in the system default encoding.
            StreamWriter sw = new StreamWriter(new FileStream(strPath, FileMode.Append), System.Text.Encoding.Default);
            sw.WriteLine(strDat);
            sw.Close();
        }

        /// <summary>
        /// 勤怠情報を結果リストへ記録
        /// </summary>
        /// <returns></returns>
        private bool wrKintaiDb()
        {
            // Returns false on any failure. The caller gets no detail beyond the message box shown
            // here.
            bool func_ret = true;

            SQLiteConnection con = new SQLiteConnection(gDbPass);
            try
            {
                con.Open();

                //データベースの設定
                SQLiteCommand cmd = new SQLiteCommand("BEGIN", con);
                // BEGIN and COMMIT are sent as plain commands, wrapping the single insert in an
                // explicit transaction.
                cmd.ExecuteNonQuery();

                //データベースの設定
                string strInsert = "INSERT INTO dRslt (Id, DtTm, AlcVal, Lvl, Opt) ";
                // AlcVal and Lvl are fixed to '-', which separates attendance rows from
                // measurement rows in dRslt. The attribute text goes into Opt.
                strInsert += "VALUES (@Id, @DtTm, '-', '-', @Opt)";

                cmd = new SQLiteCommand(strInsert, con);
                cmd.Parameters.AddWithValue("@Id", psId ?? "");
                cmd.Parameters.AddWithValue("@DtTm", psDtTm ?? "");
                cmd.Parameters.AddWithValue("@Opt", pstrAttr ?? "");
                cmd.ExecuteNonQuery();

                // If any earlier step throws, control jumps to the catch, and neither COMMIT nor
                // Close runs.
                cmd = new SQLiteCommand("COMMIT", con);
                cmd.ExecuteNonQuery();
                con.Close();
            }
            catch (System.Exception)
            {
                MessageBox.Show("記録時にエラーが発生しました。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                func_ret = false;
            }
            return func_ret;
        }

        /// <summary>
        /// データ領域にデータを書き込む
        /// </summary>
        /// <returns></returns>
        private bool wrtRsltIdCard()
        {
            bool flg_ret;
            int iRetryCnt;
            byte[] wbuf = new byte[4], buf;
            byte btAdrs;
            string strUtc4Dt;

            // Writes only while the next slot index is within pbytIdMaxBlock. Otherwise the else
            // branch reports that there is no space left.
            if (pbytIdDatWrIdx <= pbytIdMaxBlock)
            {
                // A block 0 that reads as four 0xFF bytes is treated as no card present. The
                // operator is alerted repeatedly until a real header is read, and there is no way
                // out of this wait.
                buf = get_one_blk_dat(0);
                while (buf[0] == 0xFF && buf[1] == 0xFF && buf[2] == 0xFF && buf[3] == 0xFF)
                {
                    play_sound(SOUND_EXCLAMATION);
                    disp_alarm("【警　告】", "カードをかざして下さい。\r\n測定結果をＩＤカードに書込みます。", Color.DarkOrange, 2);
                    buf = get_one_blk_dat(0);
                }
                // Up to three write attempts are made, each one bracketed by serial_start and
                // serial_stop.
                iRetryCnt = 0;
                do
                {
                    serial_start();

                    flg_ret = true;

                    // Slot indexes below 7 are raised to 7, so the lowest data address is 4 × 7 =
                    // 28.
                    if (pbytIdDatWrIdx < 7)
                    {
                        pbytIdDatWrIdx = 7;
                    }

                    // Each slot spans four consecutive blocks starting at four times the slot
                    // index. For example, index 9 writes blocks 36, 37, 38 and 39.
                    btAdrs = (byte)(4 * pbytIdDatWrIdx); //書込み位置（アドレス）
                    wbuf[0] = 0x10; //データフラグ
                    // Convert.ToByte parses psOfficeCd as hexadecimal and ORs it into the flag
                    // byte. For example, "A" gives 0x0A, so the byte becomes 0x1A.
                    wbuf[0] |= Convert.ToByte(psOfficeCd, 16);
                    // Stores the value in thousandths as a single byte. The cast truncates, so any
                    // fraction below 0.001 is dropped.
                    wbuf[1] = (byte)(max_val / 0.001);
                    wbuf[2] = 0;
                    wbuf[3] = 0;
                    flg_ret &= SERIAL.write_block_data(btAdrs++, wbuf);

                    // Each byte packs two decimal digits taken from fixed offsets of the converted
                    // time string, as tens × 16 + units. For example, the digits '4' and '7' give
                    // 0x47. The pairs are read at offsets 5–6, 8–9, 11–12 and 14–15, skipping one
                    // separator character between pairs.
                    strUtc4Dt = Jst2Utc4All(psDtTm);
                    wbuf[0] = (byte)(Convert.ToByte(strUtc4Dt.Substring(5, 1)) * 16 + Convert.ToByte(strUtc4Dt.Substring(6, 1)));
                    wbuf[1] = (byte)(Convert.ToByte(strUtc4Dt.Substring(8, 1)) * 16 + Convert.ToByte(strUtc4Dt.Substring(9, 1)));
                    wbuf[2] = (byte)(Convert.ToByte(strUtc4Dt.Substring(11, 1)) * 16 + Convert.ToByte(strUtc4Dt.Substring(12, 1)));
                    wbuf[3] = (byte)(Convert.ToByte(strUtc4Dt.Substring(14, 1)) * 16 + Convert.ToByte(strUtc4Dt.Substring(15, 1)));
                    flg_ret &= SERIAL.write_block_data(btAdrs++, wbuf);

                    // The third and fourth blocks of the slot are cleared to zero.
                    wbuf[0] = 0x00;
                    wbuf[1] = 0x00;
                    wbuf[2] = 0x00;
                    wbuf[3] = 0x00;
                    flg_ret &= SERIAL.write_block_data(btAdrs++, wbuf);

                    wbuf[0] = 0x00;
                    wbuf[1] = 0x00;
                    wbuf[2] = 0x00;
                    wbuf[3] = 0x00;
                    flg_ret &= SERIAL.write_block_data(btAdrs++, wbuf);

                    // The slot index advances only after the first attempt. Later attempts compute
                    // btAdrs from the already advanced index, and the header keeps the same value.
                    if (iRetryCnt == 0)
                    {
                        pbytIdDatWrIdx++;
                    }
                    // Block 0 is the card header: version, block limit, next write index and
                    // measurement mode. It is rewritten on every attempt so that it carries the
                    // current pbytIdDatWrIdx.
                    wbuf[0] = pbytIdVer;
                    wbuf[1] = pbytIdMaxBlock;
                    wbuf[2] = pbytIdDatWrIdx;
                    wbuf[3] = pbytIdMsrMode;
                    flg_ret &= SERIAL.write_block_data(0, wbuf);

                    serial_stop();

                    // Block 0 is read back to confirm the card is still present, again waiting
                    // while it reads as all 0xFF.
                    buf = get_one_blk_dat(0);
                    while (buf[0] == 0xFF && buf[1] == 0xFF && buf[2] == 0xFF && buf[3] == 0xFF)
                    {
                        play_sound(SOUND_EXCLAMATION);
                        disp_alarm("【警　告】", "カードをかざして下さい。\r\n測定結果をＩＤカードに書込みます。", Color.DarkOrange, 2);
                        buf = get_one_blk_dat(0);
                    }

                    iRetryCnt++;
                    // The wait loop above leaves only on a block that is not all 0xFF, so this
                    // test always holds. The retry loop therefore ends on the first attempt whose
                    // five writes all succeeded, or after three attempts.
                    if (buf[0] != 0xFF || buf[1] != 0xFF || buf[2] != 0xFF || buf[3] != 0xFF)
                    {
                        if (flg_ret)
                        {
                            break;
                        }
                    }

                } while (iRetryCnt < 3);
            }
            else
            {
                disp_alarm("【書込みエラー】", "書込み領域がありません。", Color.DarkRed, 1);
                flg_ret = false;
            }

            // Reflects only the last attempt, or false when there was no room to write.
            return flg_ret;
        }

        /// <summary>
        /// 測定モードに遷移後1分のタイムアウト
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer_1m_Tick(object sender, EventArgs e)
        {
            // Only counts ticks. The elapsed time is judged elsewhere from icntTout1m.
            icntTout1m++;
        }

        /// <summary>
        /// 測定モードに遷移後30秒のタイムアウト
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer_30s_Tick(object sender, EventArgs e)
        {
            // From the first tick on, the tick sets flgBufClr and sets istatElapse30s to 2.
            icntTout30s++;
            if (icntTout30s >= 1)
            {
                flgBufClr = true;
                istatElapse30s = 2;
            }
        }

        /// <summary>
        /// 測定モードに遷移後１０秒のタイムアウト
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer_tout10s_Tick(object sender, EventArgs e)
        {
            // Sets the flag and also counts ticks, so other code can test either the flag or the
            // count.
            flgTout10s = true;
            icntTout10s++;
        }

        /// <summary>
        /// タイムアウト時間計測
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer_tout1s_Tick(object sender, EventArgs e)
        {
            icntTout1s++;
        }

        /// <summary>
        /// DataGridViewにユーザーマスター該当レコードを表示する
        /// </summary>
        private void dspUsrMstView()
        {
            // Opens its own connection. The delete below runs before the try, so a failure there
            // is not caught by the SQLiteException handler.
            SQLiteConnection con = new SQLiteConnection(gDbPass);
            SQLiteCommand cmd = con.CreateCommand();
            con.Open();
            // Removes user rows whose Id is empty or NULL before showing the table, so such rows
            // never reach the grid.
            cmd.CommandText = "delete from mUsr where Id='' or Id isnull";
            cmd.ExecuteNonQuery();
            //
            string sql = "SELECT No AS 社員番号, Nm AS 氏名, Yomi AS ﾖﾐｶﾞﾅ, Bmn AS 部門,";
            sql += "Attr1 AS 属性１, Attr2 AS 属性２, Attr3 AS 属性３, Rmks AS 備考, Id AS ID, DelFlg AS 削除, ImgNm as 画像名,";
            sql += "OfficeCd as 事業所ｺｰﾄﾞ, flgMode as 動作ﾓｰﾄﾞ, flgAuth as 権限";
            sql += " FROM mUsr ";
            // Unless the show-deleted box is checked, only rows with DelFlg '0' are listed.
            if (cbDispDel.Checked == false)
            {
                sql += "WHERE DelFlg = '0' ";
            }
            sql += "ORDER BY No";
            try
            {
                SQLiteCommand com = new SQLiteCommand(sql, con);
                // The adapter and data set go into shared fields because btnEdit_Click later calls
                // Update through this same adapter to save the grid edits.
                datadpt = new SQLiteDataAdapter(com);
                ds = new DataSet();
                datadpt.Fill(ds, "mUsr");
                dgvUser.DataSource = ds;
                dgvUser.DataMember = "mUsr";
                dgvUser.Columns["社員番号"].Width = 40;
                dgvUser.Columns["氏名"].Width = 80;
                dgvUser.Columns["ﾖﾐｶﾞﾅ"].Width = 100;
                dgvUser.Columns["部門"].Width = 60;
                dgvUser.Columns["属性１"].Width = 70;
                dgvUser.Columns["属性２"].Width = 70;
                dgvUser.Columns["属性３"].Width = 70;
                dgvUser.Columns["備考"].Width = 100;
                dgvUser.Columns["ID"].Width = 120;
                dgvUser.Columns["削除"].Width = 40;
                dgvUser.Columns["画像名"].Width = 80;
                dgvUser.Columns["事業所ｺｰﾄﾞ"].Width = 60;
                dgvUser.Columns["動作ﾓｰﾄﾞ"].Width = 40;
                dgvUser.Columns["権限"].Width = 40;

                // Freezing column 1 also freezes every column to its left, so the employee number
                // and name stay visible while scrolling.
                dgvUser.Columns[1].Frozen = true;

                // The count 14 matches the number of selected columns. Adding a column to the
                // SELECT means raising this bound.
                for (int i = 0; i < 14; i++)
                {
                    dgvUser.Columns[i].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                    dgvUser.Columns[i].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                }
                con.Close();
            }
            catch (System.Data.SQLite.SQLiteException)
            {
                MessageBox.Show("ユーザー情報の表示に失敗しました\r\n", "警　告", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// 権限ユーザー数
        /// </summary>
        /// <returns></returns>
        private int chkAuthUsrCount()
        {
            // Returns the number of users with flgAuth '1'. A query error is only written to the
            // console, and the method then returns 0, the same result as having no authorised
            // users.
            int iret = 0;
            SQLiteConnection con = new SQLiteConnection(gDbPass);

            string sql = "SELECT count(*) FROM mUsr where flgAuth = '1'";

            SQLiteCommand cmd = new SQLiteCommand(sql, con);
            con.Open();
            try
            {
                SQLiteDataReader rd = cmd.ExecuteReader();

                if (rd.Read())
                {
                    iret = rd.GetInt32(0);
                }
                else
                {
                    iret = 0;
                }

                rd.Close();
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
            }

            return iret;
        }

        /// <summary>
        /// OkCancelのメッセージを表示する
        /// </summary>
        /// <returns>[OK]or[Cancel]</returns>
        private DialogResult dispChkMsg(string msgtyp, string msg)
        {
            // Returns OK or Cancel. Callers treat OK as "go back and fix the field" and Cancel as
            // "stop editing and discard the changes".
            return MessageBox.Show(msg, msgtyp,
                MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
        }
        #endregion

        #region [　イベント定義　]

        /// <summary>
        /// ユーザーマスターメンテナンス[編集]ボタンをクリック
        /// </summary>
        private void btnEdit_Click(object sender, EventArgs e)
        {
            String Stmp;
            DialogResult dlgRet = System.Windows.Forms.DialogResult.OK;

            // Editing is blocked during warm-up before any database work is done.
            if (flgInWarmup)
            {
                disp_alarm("【警　告】", "ウォームアップ中は編集できません。", Color.DarkRed, 3);
                return;
            }

            SQLiteConnection con = new SQLiteConnection(gDbPass);
            con.Open();
            // The button text holds the mode. "編集終了" means an edit is in progress, so this block
            // validates the rows before the save logic below.
            if (this.btnEdit.Text == "編集終了")
            {     // レコードが０件の場合
                // A RowCount of 1 or less means at most the new-entry row exists. The first row is
                // validated only if at least one of its 14 cells holds text.
                if (this.dgvUser.RowCount <= 1)
                {
                    var is_empty = true;
                    for (int j = 0; j <= 13; j++)
                    {
                        this.dgvUser.CurrentCell = this.dgvUser[j, 0];
                        Stmp = this.dgvUser.CurrentCell.Value?.ToString();	//新規行のセルは null
                        if (Stmp != "" && Stmp != null)
                        {
                            is_empty = false;
                            break;
                        }
                    }
                    if (!is_empty)
                    {
                        int i = 0;
                        // When chkPrn is checked, the required-field prompts are skipped, but the
                        // normalisation below still runs.
                        if (chkPrn.Checked == false)
                        {
                            // 社員番号入力チェック
                            if (dlgRet == System.Windows.Forms.DialogResult.OK)
                            {
                                // Cell values are converted with ToString without a null check, so
                                // a null cell here throws instead of triggering the prompt.
                                this.dgvUser.CurrentCell = this.dgvUser[0, i];
                                Stmp = this.dgvUser.CurrentCell.Value.ToString();
                                if (Stmp == "" || Stmp == null)
                                {
                                    // Choosing OK returns and leaves edit mode on so the user can
                                    // fill in the field. Choosing Cancel sets dlgRet to Cancel,
                                    // which skips the remaining checks and later leads to
                                    // discarding the edits.
                                    dlgRet = dispChkMsg("警告", "社員番号を入力して下さい。\n編集を終了する場合は[キャンセル]をクリックしてください。");
                                    if (dlgRet == System.Windows.Forms.DialogResult.OK)
                                    {
                                        return;
                                    }
                                }
                            }
                            // 氏名入力チェック
                            if (dlgRet == System.Windows.Forms.DialogResult.OK)
                            {
                                this.dgvUser.CurrentCell = this.dgvUser[1, i];
                                Stmp = this.dgvUser.CurrentCell.Value.ToString();
                                if (Stmp == "" || Stmp == null)
                                {
                                    dlgRet = dispChkMsg("警告", "氏名を入力して下さい。\n編集を終了する場合は[キャンセル]をクリックしてください。");
                                    if (dlgRet == System.Windows.Forms.DialogResult.OK)
                                    {
                                        return;
                                    }
                                }
                            }
                            // ヨミガナ入力チェック
                            if (dlgRet == System.Windows.Forms.DialogResult.OK)
                            {
                                this.dgvUser.CurrentCell = this.dgvUser[2, i];
                                Stmp = this.dgvUser.CurrentCell.Value.ToString();
                                if (Stmp == "" || Stmp == null)
                                {
                                    dlgRet = dispChkMsg("警告", "ヨミガナを入力して下さい。\n編集を終了する場合は[キャンセル]をクリックしてください。");
                                    if (dlgRet == System.Windows.Forms.DialogResult.OK)
                                    {
                                        return;
                                    }
                                }
                            }
                            // 部門入力チェック
                            if (dlgRet == System.Windows.Forms.DialogResult.OK)
                            {
                                this.dgvUser.CurrentCell = this.dgvUser[3, i];
                                Stmp = this.dgvUser.CurrentCell.Value.ToString();
                                if (Stmp == "" || Stmp == null)
                                {
                                    dlgRet = dispChkMsg("警告", "部門を入力して下さい。\n編集を終了する場合は[キャンセル]をクリックしてください。");
                                    if (dlgRet == System.Windows.Forms.DialogResult.OK)
                                    {
                                        return;
                                    }
                                }
                            }
                            // 削除フラグチェック
                            if (dlgRet == System.Windows.Forms.DialogResult.OK)
                            {
                                this.dgvUser.CurrentCell = this.dgvUser[9, i];
                                Stmp = this.dgvUser.CurrentCell.Value.ToString();
                                if (Stmp == "" || Stmp == null)
                                {
                                    dlgRet = dispChkMsg("警告", "削除フラグを入力して下さい。\n編集を終了する場合は[キャンセル]をクリックしてください。");
                                    if (dlgRet == System.Windows.Forms.DialogResult.OK)
                                    {
                                        return;
                                    }
                                }
                            }
                        }

                        // 削除フラグ修正
                        this.dgvUser.CurrentCell = this.dgvUser[9, i];
                        // After convNarrow, any delete flag other than "0" or "1" is forced to
                        // "0". For example, an empty cell or "2" both become "0".
                        Stmp = this.dgvUser.CurrentCell.Value.ToString();
                        Stmp = this.convNarrow(Stmp);
                        if (Stmp != "0" && Stmp != "1")
                        {
                            this.dgvUser.CurrentCell.Value = "0";
                        }
                        else
                        {
                            this.dgvUser.CurrentCell.Value = Stmp;
                        }

                        // 事業所CD
                        this.dgvUser.CurrentCell = this.dgvUser[11, i];
                        // An empty office code after convNarrow is set to "0". Any other text is
                        // kept as converted.
                        Stmp = this.dgvUser.CurrentCell.Value.ToString();
                        Stmp = this.convNarrow(Stmp);
                        if (Stmp == "" || Stmp == null)
                        {
                            this.dgvUser.CurrentCell.Value = "0";
                        }
                        else
                        {
                            this.dgvUser.CurrentCell.Value = Stmp;
                        }

                        // 動作モードチェック
                        this.dgvUser.CurrentCell = this.dgvUser[12, i];
                        // The operation mode and the authority flag follow the same rule as the
                        // delete flag: anything but "0" or "1" becomes "0".
                        Stmp = this.dgvUser.CurrentCell.Value.ToString();
                        Stmp = this.convNarrow(Stmp);
                        if (Stmp != "0" && Stmp != "1")
                        {
                            this.dgvUser.CurrentCell.Value = "0";
                        }
                        else
                        {
                            this.dgvUser.CurrentCell.Value = Stmp;
                        }

                        // 権限チェック
                        this.dgvUser.CurrentCell = this.dgvUser[13, i];
                        Stmp = this.dgvUser.CurrentCell.Value.ToString();
                        Stmp = this.convNarrow(Stmp);
                        if (Stmp != "0" && Stmp != "1")
                        {
                            this.dgvUser.CurrentCell.Value = "0";
                        }
                        else
                        {
                            this.dgvUser.CurrentCell.Value = Stmp;
                        }
                    }
                }
                // レコードが１件以上ある場合
                else
                {

                    // Stops before the last grid row, so the new-entry row is neither validated
                    // nor normalised. Each row runs the same checks as the single-row case above.
                    for (int i = 0; i < this.dgvUser.RowCount - 1; i++)
                    {
                        if (chkPrn.Checked == false)
                        {
                            // 社員番号入力チェック
                            if (dlgRet == System.Windows.Forms.DialogResult.OK)
                            {
                                this.dgvUser.CurrentCell = this.dgvUser[0, i];
                                Stmp = this.dgvUser.CurrentCell.Value.ToString();
                                if (Stmp == "" || Stmp == null)
                                {
                                    dlgRet = dispChkMsg("警告", "社員番号を入力して下さい。\n編集を終了する場合は[キャンセル]をクリックしてください。");
                                    if (dlgRet == System.Windows.Forms.DialogResult.OK)
                                    {
                                        return;
                                    }
                                }
                            }

                            // 氏名入力チェック
                            if (dlgRet == System.Windows.Forms.DialogResult.OK)
                            {
                                this.dgvUser.CurrentCell = this.dgvUser[1, i];
                                Stmp = this.dgvUser.CurrentCell.Value.ToString();
                                if (Stmp == "" || Stmp == null)
                                {
                                    dlgRet = dispChkMsg("警告", "氏名を入力して下さい。\n編集を終了する場合は[キャンセル]をクリックしてください。");
                                    if (dlgRet == System.Windows.Forms.DialogResult.OK)
                                    {
                                        return;
                                    }
                                }
                            }

                            // ヨミガナ入力チェック
                            if (dlgRet == System.Windows.Forms.DialogResult.OK)
                            {
                                this.dgvUser.CurrentCell = this.dgvUser[2, i];
                                Stmp = this.dgvUser.CurrentCell.Value.ToString();
                                if (Stmp == "" || Stmp == null)
                                {
                                    dlgRet = dispChkMsg("警告", "ヨミガナを入力して下さい。\n編集を終了する場合は[キャンセル]をクリックしてください。");
                                    if (dlgRet == System.Windows.Forms.DialogResult.OK)
                                    {
                                        return;
                                    }
                                }
                            }

                            // 部門入力チェック
                            if (dlgRet == System.Windows.Forms.DialogResult.OK)
                            {
                                this.dgvUser.CurrentCell = this.dgvUser[3, i];
                                Stmp = this.dgvUser.CurrentCell.Value.ToString();
                                if (Stmp == "" || Stmp == null)
                                {
                                    dlgRet = dispChkMsg("警告", "部門を入力して下さい。\n編集を終了する場合は[キャンセル]をクリックしてください。");
                                    if (dlgRet == System.Windows.Forms.DialogResult.OK)
                                    {
                                        return;
                                    }
                                }
                            }

                            // 削除フラグチェック
                            if (dlgRet == System.Windows.Forms.DialogResult.OK)
                            {
                                this.dgvUser.CurrentCell = this.dgvUser[9, i];
                                Stmp = this.dgvUser.CurrentCell.Value.ToString();
                                if (Stmp == "" || Stmp == null)
                                {
                                    dlgRet = dispChkMsg("警告", "削除フラグを入力して下さい。\n編集を終了する場合は[キャンセル]をクリックしてください。");
                                    if (dlgRet == System.Windows.Forms.DialogResult.OK)
                                    {
                                        return;
                                    }
                                }
                            }
                        }

                        // 削除フラグ修正
                        this.dgvUser.CurrentCell = this.dgvUser[9, i];
                        Stmp = this.dgvUser.CurrentCell.Value.ToString();
                        Stmp = this.convNarrow(Stmp);
                        if (Stmp != "0" && Stmp != "1")
                        {
                            this.dgvUser.CurrentCell.Value = "0";
                        }
                        else
                        {
                            this.dgvUser.CurrentCell.Value = Stmp;
                        }

                        // 事業所CD
                        this.dgvUser.CurrentCell = this.dgvUser[11, i];
                        Stmp = this.dgvUser.CurrentCell.Value.ToString();
                        Stmp = this.convNarrow(Stmp);
                        if (Stmp == "" || Stmp == null)
                        {
                            this.dgvUser.CurrentCell.Value = "0";
                        }
                        else
                        {
                            this.dgvUser.CurrentCell.Value = Stmp;
                        }

                        // 動作モードチェック
                        this.dgvUser.CurrentCell = this.dgvUser[12, i];
                        Stmp = this.dgvUser.CurrentCell.Value.ToString();
                        Stmp = this.convNarrow(Stmp);
                        if (Stmp != "0" && Stmp != "1")
                        {
                            this.dgvUser.CurrentCell.Value = "0";
                        }
                        else
                        {
                            this.dgvUser.CurrentCell.Value = Stmp;
                        }

                        // 権限チェック
                        this.dgvUser.CurrentCell = this.dgvUser[13, i];
                        Stmp = this.dgvUser.CurrentCell.Value.ToString();
                        Stmp = this.convNarrow(Stmp);
                        if (Stmp != "0" && Stmp != "1")
                        {
                            this.dgvUser.CurrentCell.Value = "0";
                        }
                        else
                        {
                            this.dgvUser.CurrentCell.Value = Stmp;
                        }
                    }
                }
            }

            // The rest of the handler runs for both modes: if the button reads "編集" an edit is
            // started, otherwise the edit is saved or discarded.
            this.dgvUser.Refresh();
            this.dgvUser.CurrentCell = this.dgvUser[0, 0];

            System.Windows.Forms.Application.DoEvents();

            // The text still reads "編集" only when this click is starting an edit, because the
            // validation block above never changes the button text.
            if (this.btnEdit.Text == "編集")
            {
                //IDカードチェック
                disp_id_auth_msg();

                // If no user has authority yet, editing is granted without a card read so that the
                // first authorised user can be set up.
                if (chkAuthUsrCount() == 0)
                {
                    psAuth = "1";
                }
                else
                {
                    // The flag is raised while this handler polls the card reader.
                    pflgInUsrMstIdRd = true;
                    do
                    {
                        // Polls every 50 ms and keeps the UI responsive with DoEvents. It gives up
                        // if the function mode leaves 2 or the application is closing.
                        if (this.pFuncMode != 2)
                        {
                            return;
                        }
                        if (this.pflgAppEnd == true)
                        {
                            return;
                        }

                        Thread.Sleep(50);
                        System.Windows.Forms.Application.DoEvents();

                        p_read_uid = this.readID_NB();
                    } while (this.p_read_uid == "");
                    pflgInUsrMstIdRd = false;
                    // The authority of the user whose card was read decides below whether editing
                    // is allowed.
                    this.psAuth = read_mUsr_Auth(this.p_read_uid);
                }

                // Only an authority of "1" unlocks the grid and shows the ID, image and
                // office-code controls.
                if (psAuth == "1")
                {
                    this.dgvUser.ReadOnly = false;
                    this.btnEdit.Text = "編集終了";
                    btnIDRead.Visible = true;
                    btnImgRead.Visible = true;
                    btnOfficeCd.Visible = true;
                    cmbOfficeCd.Visible = true;
                    disp_id_auth_OK_msg();
                }
                else
                {
                    btnOfficeCd.Visible = false;
                    cmbOfficeCd.Visible = false;
                    btnOfficeCd.Visible = false;
                    cmbOfficeCd.Visible = false;
                    MessageBox.Show("権限がないため、編集することはできません。", "警　告", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            else
            {
                // OK means every prompt was either never shown or answered with OK, so the rows
                // are saved. Cancel falls to the discard branch further down.
                if (dlgRet == System.Windows.Forms.DialogResult.OK)
                {
                    int i;
                    // Every row except the new-entry row must have an ID. One empty ID stops the
                    // save before the grid is locked, so the edit stays open.
                    for (i = 0; i < this.dgvUser.RowCount - 1; i++)
                    {
                        this.dgvUser.CurrentCell = this.dgvUser[8, i];
                        Stmp = this.dgvUser.CurrentCell.Value.ToString();
                        if (Stmp == "" || Stmp == null)
                        {
                            MessageBox.Show("必ずID読込を行って下さい。", "警　告", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            return;
                        }
                    }

                    this.dgvUser.ReadOnly = true;
                    this.btnEdit.Text = "編集";

                    btnIDRead.Visible = false;
                    btnImgRead.Visible = false;
                    btnOfficeCd.Visible = false;
                    cmbOfficeCd.Visible = false;
                    
                    disp_id_auth_normal_msg();

                    // A copy of the edited data set, with its row states, is taken so that the
                    // grid can show the edits again if the save fails.
                    DataSet dsTemp = ds.Copy();

                    // The command builder derives the UPDATE from the adapter's SELECT. The select
                    // command is bound to this connection and transaction so the refill and update
                    // happen inside the transaction.
                    SQLiteCommandBuilder builder = new SQLiteCommandBuilder(datadpt);
                    SQLiteTransaction tran = con.BeginTransaction();
                    datadpt.SelectCommand.Connection = con;
                    datadpt.SelectCommand.Transaction = tran;

                    try
                    {
                        // Fill runs before the update inside the transaction, then the changed
                        // rows in ds are written back, and the transaction is committed only if
                        // everything succeeds.
                        datadpt.Fill(ds, "mUsr");
                        datadpt.UpdateCommand = builder.GetUpdateCommand();
                        datadpt.Update(ds, "mUsr");

                        tran.Commit();
                    }
                    catch (SQLiteException e1)
                    {
                        // Both branches roll back and rebind the grid to the snapshot. They differ
                        // only in the message shown.
                        if (e1.ErrorCode == (int)SQLiteErrorCode.Constraint)
                        {
                            // 主キーが被ってる。DeleteのつもりだったがUpdate扱いになった事を示す。
                            tran.Rollback();
                            ds = dsTemp.Copy();
                            dgvUser.DataSource = ds;
                            dgvUser.DataMember = "mUsr";
                            MessageBox.Show("IDが重複しています。", "警　告", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                        else
                        {
                            tran.Rollback();
                            ds = dsTemp.Copy();
                            dgvUser.DataSource = ds;
                            dgvUser.DataMember = "mUsr";
                            MessageBox.Show("更新処理でエラーが発生しました。\r\n" + e1.Message, "警　告", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                    }
                    System.Windows.Forms.Application.DoEvents();

                    // Whether the save succeeded or not, the table is then cleared and refilled
                    // from the database, so the grid ends up showing the stored state.
                    ds.Clear();
                    datadpt.Fill(ds, "mUsr");
                    // Only the first eleven columns get their widths set here. The office code,
                    // mode and authority columns keep the widths they had before.
                    dgvUser.Columns["社員番号"].Width = 40;
                    dgvUser.Columns["氏名"].Width = 80;
                    dgvUser.Columns["ﾖﾐｶﾞﾅ"].Width = 100;
                    dgvUser.Columns["部門"].Width = 60;
                    dgvUser.Columns["属性１"].Width = 70;
                    dgvUser.Columns["属性２"].Width = 70;
                    dgvUser.Columns["属性３"].Width = 70;
                    dgvUser.Columns["備考"].Width = 100;
                    dgvUser.Columns["ID"].Width = 120;
                    dgvUser.Columns["削除"].Width = 40;
                    dgvUser.Columns["画像名"].Width = 80;

                    dgvUser.Refresh();
                    con.Close();
                }

                else if (dlgRet == System.Windows.Forms.DialogResult.Cancel)
                {
                    // Cancel leaves edit mode and reloads the table through dspUsrMstView, which
                    // drops all unsaved grid edits.
                    this.dgvUser.ReadOnly = true;
                    this.btnEdit.Text = "編集";
                    btnIDRead.Visible = false;
                    btnImgRead.Visible = false;
                    btnOfficeCd.Visible = false;
                    cmbOfficeCd.Visible = false;

                    disp_id_auth_normal_msg();

                    this.dspUsrMstView();
                    return;
                }
            }
            // The card UID is cleared so the next edit start waits for a new card read.
            this.p_read_uid = "";
        }

        /// <summary>
        /// ユーザーマスターメンテナンス[削除データ表示]チェンジイベント
        /// </summary>
        private void cbDispDel_CheckedChanged(object sender, EventArgs e)
        {
            // Rebuilds the grid with the same query and column widths as dspUsrMstView, but
            // without deleting empty-Id rows and without a try/catch. Fill opens and closes the
            // connection itself, and the shared adapter and data set are replaced.
            SQLiteConnection con = new SQLiteConnection(gDbPass);
            string sql = "SELECT No AS 社員番号, Nm AS 氏名, Yomi AS ﾖﾐｶﾞﾅ, Bmn AS 部門,";
            sql += "Attr1 AS 属性１, Attr2 AS 属性２, Attr3 AS 属性３, Rmks AS 備考, Id AS ID, DelFlg AS 削除, ImgNm as 画像名,";
            sql += "OfficeCd as 事業所ｺｰﾄﾞ, flgMode as 動作ﾓｰﾄﾞ, flgAuth as 権限";
            sql += " FROM mUsr ";
            if (cbDispDel.Checked == false)
            {
                sql += "WHERE DelFlg = '0' ";
            }
            sql += "ORDER BY No";
            SQLiteCommand com = new SQLiteCommand(sql, con);
            datadpt = new SQLiteDataAdapter(com);
            ds = new DataSet();
            datadpt.Fill(ds, "mUsr");
            dgvUser.DataSource = ds;
            dgvUser.DataMember = "mUsr";
            dgvUser.Columns["社員番号"].Width = 40;
            dgvUser.Columns["氏名"].Width = 80;
            dgvUser.Columns["ﾖﾐｶﾞﾅ"].Width = 100;
            dgvUser.Columns["部門"].Width = 60;
            dgvUser.Columns["属性１"].Width = 70;
            dgvUser.Columns["属性２"].Width = 70;
            dgvUser.Columns["属性３"].Width = 70;
            dgvUser.Columns["備考"].Width = 100;
            dgvUser.Columns["ID"].Width = 120;
            dgvUser.Columns["削除"].Width = 40;
            dgvUser.Columns["画像名"].Width = 80;
            dgvUser.Columns["事業所ｺｰﾄﾞ"].Width = 60;
            dgvUser.Columns["動作ﾓｰﾄﾞ"].Width = 40;
            dgvUser.Columns["権限"].Width = 40;
        }
        #endregion

    }
}
