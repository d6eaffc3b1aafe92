/*
 * Turns a buffer of printer control bytes into a sequence of decoded command records and can write
 * those records as a hex-and-text listing. The constructor stores the buffer and calls SetIndex,
 * which moves the start past a recognised leading header and, when a recognised trailer is also
 * present, keeps the trailer out of parsing. Each Parse call decodes one command at m_index, moves
 * m_index past it and returns a PL201N holding the code, its operands and its start offset; once
 * the readable bytes are used up it returns End. Parse keeps state between calls (line-feed pitch,
 * magnification, kanji mode) and copies it into later records. WriteToText lists the records held
 * in dt, which this class never adds to, and labels each one from PL201Note.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;

namespace Garmerel.AvxPrint
{
    // PL201プリンター制御文字クラス
    public class PL201
    {
        // "\u001b%-12345X@PJL JOB USER=\""
        private static byte[] m_bt1st1 = {
                                              0x1b, 0x25, 0x2d, 0x31, 0x32, 0x33, 0x34, 0x35, 0x58, 
                                              0x40, 0x50, 0x4a,  0x4c, 0x20,
                                              0x4a, 0x4f, 0x42,  0x20,
                                              0x55, 0x53, 0x45, 0x52, 0x3d, 0x22
                                          };
        // "\"\r\n@PJL ENTER LANGUAGE=DEFAULT\r\n"
        private static byte[] m_bt1st2 = {
                                              0x22, 0x0d, 0x0a, 
                                                0x40, 0x50, 0x4a,  0x4c, 0x20,
                                                0x45, 0x4e, 0x54, 0x45, 0x52, 0x20,
                                                0x4c, 0x41, 0x4e, 0x47, 0x55, 0x41, 0x47, 0x45, 0x3d, 0x44, 0x45, 0x46, 0x41, 0x55, 0x4c, 0x54,
                                                0x0d, 0x0a
                                          };
        // "\u001b%-12345X@PJL JOB\r\n@PJL ENTER LANGUAGE=NPDL\r\n"
        private static byte[] m_bt1st12 = {
                                              0x1b, 0x25, 0x2d, 0x31, 0x32, 0x33, 0x34, 0x35, 0x58, 
                                              0x40, 0x50, 0x4a,  0x4c, 0x20,
                                              0x4a, 0x4f, 0x42,  0x0d, 0x0a, 
                                              0x40, 0x50, 0x4a,  0x4c, 0x20,
                                              0x45, 0x4e, 0x54, 0x45, 0x52, 0x20,
                                              0x4c, 0x41, 0x4e, 0x47, 0x55, 0x41, 0x47, 0x45, 0x3d, 0x4e, 0x50, 0x44, 0x4c, 
                                              0x0d, 0x0a
                                          };
        // "\u001b%-12345X@PJL EOJ\r\n@PJL ENTER LANGUAGE=DEFAULT\r\n"
        private static byte[] m_btlast = {
                                              0x1b, 0x25, 0x2d, 0x31, 0x32, 0x33, 0x34, 0x35, 0x58, 
                                              0x40, 0x50, 0x4a,  0x4c, 0x20,
                                              0x45, 0x4f, 0x4a, 0x0d, 0x0a, 
                                              0x40, 0x50, 0x4a,  0x4c, 0x20,
                                              0x45, 0x4e, 0x54, 0x45, 0x52, 0x20,
                                              0x4c, 0x41, 0x4e, 0x47, 0x55, 0x41, 0x47, 0x45, 0x3d, 0x44, 0x45, 0x46, 0x41, 0x55, 0x4c, 0x54,
                                              0x0d, 0x0a
                                          };
        /// <summary>
        /// Whole input buffer, including any header and trailer; Parse reads it directly at
        /// m_index.
        /// </summary>
        public byte[] m_buf = null;
        /// <summary>
        /// Offset of the next byte Parse will read. SetIndex sets it past a matched header, and
        /// every command Parse decodes advances it.
        /// </summary>
        public int m_index;
        /// <summary>
        /// Count of bytes at the end of m_buf kept out of parsing. It is 0 unless SetIndex matched
        /// both a header and the trailer, and then it is the trailer length. CheckBufIndex and
        /// WriteToText subtract it from the buffer length.
        /// </summary>
        public int m_lastCut;
        /// <summary>
        /// When true, printable bytes are read as two-byte codes. ESC K sets it and ESC H clears
        /// it.
        /// </summary>
        private bool m_bIsKanji = false;

        /// <summary>
        /// Records listed by WriteToText. They must be in parse order, because each record's byte
        /// span runs from its own index up to the next record's index.
        /// </summary>
        public List<PL201N> dt;

        /// <summary>
        /// Current line-feed pitch. ESC T sets it, ESC A resets it to 20, and each LF record copies
        /// it into d.
        /// </summary>
        private int m_nKaigyo120 = 20;
        /// <summary>
        /// Last ESC e value. Every printed-character record copies it into d.
        /// </summary>
        private int m_nBairitsu = 11;   // ESC 'e' db1 db2 対象文字の縦横の拡大率を指定 db = (M/10) + 1

        // コンストラクタ
        public PL201(byte[] buf)
        {
            m_buf = buf;
            m_index = 0;
            m_lastCut = 0;
            // SetIndex runs after m_index and m_lastCut are zeroed. If no header matches, parsing
            // starts at 0 and nothing is cut from the end.
            SetIndex(buf);
            dt = new List<PL201N>();            
        }
        
        /// <summary>
        /// Recognises one of two header forms. If the buffer starts with m_bt1st1, the
        /// variable-length field after it is skipped by searching for the first byte of m_bt1st2
        /// and then requiring all of m_bt1st2 there. Otherwise the fixed header m_bt1st12 is tried.
        /// The trailer is compared only when a header matched. m_index is then moved past the
        /// header, and m_lastCut is set only if the trailer matched as well.
        /// </summary>
        public void SetIndex(byte[] buf)
        {
           bool bMatch = true;
           int nStart = 0;
           for (int index = 0; index < m_bt1st1.Length; ++index)
           {
              if (buf[index] != m_bt1st1[index])
              {
                 bMatch = false;
                 break;
              }
           }
           if (bMatch)
           {
              // The search starts right after m_bt1st1, which is 24 bytes. With a 3-byte field,
              // m_bt1st2 begins at 27; its 32 bytes carry index1 up to 59, which becomes nStart.
              for (int index1 = m_bt1st1.Length; index1 < buf.Length; ++index1)
              {
                 if (buf[index1] == m_bt1st2[0])
                 {
                    for (int index2 = 0; index2 < m_bt1st2.Length; ++index2)
                    {
                       if (buf[index1] != m_bt1st2[index2])
                       {
                          bMatch = false;
                          break;
                       }
                       // This increments the outer loop variable too, so after a full match index1
                       // points just past m_bt1st2. The break below then leaves the outer loop.
                       ++index1;
                    }
                    // On a mismatch, bMatch becomes false and nStart is left unused. If no quote is
                    // found, nStart stays 0 and bMatch stays true, so parsing starts at 0 while the
                    // trailer is still checked.
                    nStart = index1;
                    break;
                 }
              }
           }
           else
           {
              // Reset because the failed m_bt1st1 comparison left it false.
              bMatch = true;
              for (int index = 0; index < m_bt1st12.Length; ++index)
              {
                 if (buf[index] != m_bt1st12[index])
                 {
                    bMatch = false;
                    break;
                 }
                 // nStart ends one past the last header byte, so parsing starts after the
                 // header's final LF.
                 nStart = index + 1;
              }
           }
           if (bMatch)
           {
              // The trailer must occupy exactly the last m_btlast.Length bytes of the buffer.
              int index1 = buf.Length - m_btlast.Length;
              for (int index2 = 0; index2 < m_btlast.Length; ++index2)
              {
                 if (buf[index1] != m_btlast[index2])
                 {
                    bMatch = false;
                    break;
                 }
                 ++index1;
              }
              // The start offset is applied whenever a header matched, even when the trailer does
              // not match and m_lastCut stays 0.
              this.m_index = nStart;
              if (bMatch)
              {
                 this.m_lastCut = m_btlast.Length;
              }
           }
        }

        // PL201N解析とは関係のない後部情報を除いた該当箇所が使われているかどう
        // かを調べる
        private bool CheckBufIndex()
        {
            // True while m_index lies before the excluded trailer. Example: for a 100-byte buffer
            // with a 48-byte trailer, offsets 0 to 51 are readable and offset 52 returns false.
            return (m_buf.Length - m_lastCut) > m_index;
        }

        // 現在のインデックス位置の値を返す
        private byte GetByte()
        {
            // Does not advance. Reading past the readable range throws, so a command cut short by
            // the end of data surfaces as a parse error and does not run into the trailer.
            if (CheckBufIndex())
            {
                return m_buf[m_index];
            }
            throw (new PL201Exception("Parse Error [GetByte]"));
        }

        /// <summary>
        /// No bounds check here; the next GetByte catches an overrun.
        /// </summary>
        private void MoveNext()
        {
            m_index++;
        }

        //1D <n> 10進数で指定。10以上の1D制御コードは2Dとして扱われる
        private int Get1D()
        {
            // Accepts a byte whose high nibble is 3 and returns its low nibble. Example: 0x37
            // gives 7. The byte is consumed before the check, so m_index has already moved when
            // this throws.
            int f = GetByte();
            MoveNext();
            if ((f & 0xF0) == 0x30)
            {
                f = f & 0x0f;
                return f;
            }
            throw (new PL201Exception("Parse Error [Get1D]"));

        }
        //2D <n> 10進数で指定。10以上の1D制御コードは2Dとして扱われる。(列調整記述指定子)
        private int Get2D()
        {
            // Two digit bytes, with the first as the tens digit. Example: 0x32 0x30 gives 20. Both
            // bytes are consumed even when this throws.
            int f = GetByte();
            MoveNext();
            int ff = GetByte();
            MoveNext();
            if ((f & 0xF0) == 0x30 && (ff & 0xF0) == 0x30)
            {
                f = f & 0x0f;
                ff = ff & 0x0f;
                return f * 10 + ff;
            }
            throw (new PL201Exception("Parse Error [Get2D]"));
        }

        private int Get3D()
        {
            int f = Get2D();
            int ff = GetByte();
            MoveNext();
            if ((ff & 0xF0) == 0x30)
            {
                ff = ff & 0x0f;
                return f * 10 + ff;
            }
            throw (new PL201Exception("Parse Error [Get3D]"));
        }
        /// <summary>
        /// Two Get2D pairs, high pair first. Example: 0x31 0x32 0x33 0x34 gives 12 * 100 + 34 =
        /// 1234.
        /// </summary>
        private int Get4D()
        {
            int ff = Get2D();
            int f = Get2D();
            return ff * 100 + f;
        }
        /// <summary>
        /// Two raw bytes with the low byte first and no digit check. Example: 0x34 0x12 gives
        /// 0x1234 (4660).
        /// </summary>
        private int Get2H()
        {
            int f = GetByte();
            MoveNext();
            byte ff = GetByte();
            MoveNext();
            return ff * 0x100 + f;
        }

        /// <summary>
        /// Decodes one command starting at m_index and leaves m_index just past it. At the end of
        /// readable data it returns an End record without moving, so repeated calls keep returning
        /// End. An unknown ESC or FS subcode, or a bad operand, throws PL201Exception after m_index
        /// has already advanced part of the way.
        /// </summary>
        public PL201N Parse()
        {
            PL201N pl = new PL201N();
            // Taken before any byte is read, so it marks the command's first byte; WriteToText
            // uses it to slice the bytes shown for each record.
            pl.index = m_index;
            if (!CheckBufIndex())
            {
                pl.Code = EPL201.End;
                return pl;
            }
            byte sw = GetByte();
            switch (sw)
            {
                case 0x1F:
                    pl.Code = EPL201.US;
                    MoveNext();
                    // The byte after 0x1F, less 0x10, is stored as d. Only raw bytes 0x10 to 0x58
                    // (d from 0 to 0x48) are accepted. Example: 0x13 gives d = 3.
                    pl.d = GetByte() - 0x10;
                    MoveNext();
                    if (0 <= pl.d && pl.d <= 0x48)
                    {

                    }
                    else
                    {
                        // 0x10 is added back so the message shows the raw byte.
                        throw (new PL201Exception("Parse Error [US" + (pl.d.HasValue ? pl.d + 0x10 : null) + "]"));
                    }
                    break;
                case 0x1B: //ESC
                    // Steps over the ESC byte; each case below then consumes its own subcode byte.
                    MoveNext();
                    sw = GetByte();
                    switch (sw)
                    {
                        // ESC followed by 0x00 to 0x08 takes no operand; only the subcode is
                        // recorded.
                        case 0x00:
                            pl.Code = EPL201.ESC_00;
                            MoveNext();
                            break;
                        case 0x01:
                            pl.Code = EPL201.ESC_01;
                            MoveNext();
                            break;
                        case 0x02:
                            pl.Code = EPL201.ESC_02;
                            MoveNext();
                            break;
                        case 0x03:
                            pl.Code = EPL201.ESC_03;
                            MoveNext();
                            break;
                        case 0x04:
                            pl.Code = EPL201.ESC_04;
                            MoveNext();
                            break;
                        case 0x05:
                            pl.Code = EPL201.ESC_05;
                            MoveNext();
                            break;
                        case 0x06:
                            pl.Code = EPL201.ESC_06;
                            MoveNext();
                            break;
                        case 0x07:
                            pl.Code = EPL201.ESC_07;
                            MoveNext();
                            break;
                        case 0x08:
                            pl.Code = EPL201.ESC_08;
                            MoveNext();
                            break;

                        case 0x41:  //ESC_A
                            // Back to the initial pitch of 20, so later LF records carry 20.
                            m_nKaigyo120 = 20;
                            pl.Code = EPL201.ESC_A;
                            MoveNext();
                            break;

                        case 0x48:  //ESC_H
                            // From here on, printable bytes are read one at a time again.
                            m_bIsKanji = false;
                            pl.Code = EPL201.ESC_H;
                            MoveNext();
                            break;

                        case 0x54:  //ESC_T
                            pl.Code = EPL201.ESC_T;
                            MoveNext();
                            // ESC 'T' db  n/120インチ改行モードを設定する
                            pl.d = Get2D();
                            // Later LF records report this value. Example: operand bytes 0x31 0x35
                            // give 15.
                            m_nKaigyo120 = pl.d.Value;
                            break;
                        case 0x57:  //ESC_W
                            pl.Code = EPL201.ESC_W;
                            MoveNext();
                            // A four-digit decimal count followed by a 16-bit value stored low
                            // byte first; ToString shows both.
                            pl.d = Get4D();
                            pl.h = Get2H();
                            break;

                        case 0x63:  //ESC_c_1
                            pl.Code = EPL201.ESC_c_1;
                            MoveNext();
                            // The second MoveNext skips the byte after the subcode without
                            // checking it.
                            MoveNext();
                            break;
                        case 0x65:  //ESC_e
                            pl.Code = EPL201.ESC_e;
                            MoveNext();
                            pl.d = Get2D();
                            // Every later character record carries this value in d.
                            m_nBairitsu = pl.d.Value;
                            break;
                        case 0x4B://ESC_K
                            // From here on, each printable byte starts a two-byte code.
                            m_bIsKanji = true;
                            pl.Code = EPL201.ESC_K;
                            MoveNext();
                            break;

                        case 0x25:  //ESC_25h
                            pl.Code = EPL201.ESC_25h;
                            MoveNext();
                            break;
                        case 0x4D://ESC_M
                            pl.Code = EPL201.ESC_M;
                            MoveNext();
                            break;
                        case 0x58://ESC_X
                            pl.Code = EPL201.ESC_X;
                            MoveNext();
                            break;
                        case 0x59://ESC_Y
                            pl.Code = EPL201.ESC_Y;
                            MoveNext();
                            break;

                        case 0x5F:  //ESC_5F
                            MoveNext();
                            // The braces only form a block. Its break leaves the ESC switch for
                            // digit 1 or 2, and any other digit reaches the throw below.
                            pl.d = Get1D();
                            {
                                if (pl.d == 1)
                                {
                                    pl.Code = EPL201.ESC__1;
                                    break;
                                }
                                else if (pl.d == 2)
                                {
                                    pl.Code = EPL201.ESC__2;
                                    break;
                                }
                            }
                            throw (new PL201Exception("Parse Error [ESC 1B " + pl.d + "]"));

                        case 0x46:  //ESC_F
                            pl.Code = EPL201.ESC_F;
                            MoveNext();
                            pl.d = Get4D();
                            break;
                        default:
                            // The subcode was not consumed, so GetByte reads it again for the
                            // message.
                            throw (new PL201Exception("Parse Error [ESC 0x" + GetByte().ToString("X02") + "]"));
                    }
                    break;
                case 0x1C: //FS
                    // Steps over FS; each case consumes its own subcode.
                    MoveNext();
                    sw = GetByte();
                    switch (sw)
                    {
                        case 0x41://FS_A
                            pl.Code = EPL201.FS_A;
                            MoveNext()  ;
                            break;
                        case 0x42://FS_B
                            pl.Code = EPL201.FS_B;
                            MoveNext();
                            break;
                        case 0x43://FS_C
                            pl.Code = EPL201.FS_C;
                            MoveNext();
                            break;
                        case 0x44://FS_D
                            pl.Code = EPL201.FS_D;
                            MoveNext();
                            break;
                        case 0x46://FS_F
                            pl.Code = EPL201.FS_F;
                            MoveNext();
                            break;
                        case 0x47://FS_G
                            pl.Code = EPL201.FS_G;
                            MoveNext();
                            break;
                        case 0x30: //FS 0
                            {
                                MoveNext();
                                int sL = 0;
                                // The first byte after FS 0 must decode to a digit n greater than
                                // 0. Then n more characters are read, and the digit itself is kept
                                // at the front of s. Example: bytes that decode to 4L123 give s =
                                // "4L123".
                                char ssL = PL201N.jis2unicode(GetByte());
                                if (int.TryParse(ssL.ToString(), out sL) && sL > 0)
                                {
                                    string str = sL.ToString();
                                    MoveNext();
                                    for (int iii = 0; iii < sL; iii++)
                                    {
                                        ssL = PL201N.jis2unicode(GetByte());
                                        str += ssL.ToString();
                                        MoveNext();
                                    }
                                    pl.s = str;
                                }
                                else
                                {
                                    // A zero length, or a byte that does not decode to a digit,
                                    // ends up here.
                                    throw (new PL201Exception("Parse Error [FS 0]"));
                                }

                                // The prefix picks the subcode and is removed from s. In the
                                // example above, "4L123" becomes FS_04L with s = "123". The "7S1"
                                // prefix is three characters long, so three are removed. An
                                // unmatched prefix keeps the full text, including the length
                                // digit, under FS_0.
                                if (pl.s.StartsWith("2V"))
                                {
                                    pl.Code = EPL201.FS_02V;
                                    pl.s = pl.s.Substring(2);
                                }
                                else if (pl.s.StartsWith("4L"))
                                {
                                    pl.Code = EPL201.FS_04L;
                                    pl.s = pl.s.Substring(2);
                                }
                                else if (pl.s.StartsWith("4S"))
                                {
                                    pl.Code = EPL201.FS_04S;
                                    pl.s = pl.s.Substring(2);
                                }
                                else if (pl.s.StartsWith("6M"))
                                {
                                    pl.Code = EPL201.FS_06M;
                                    pl.s = pl.s.Substring(2);
                                }
                                else if (pl.s.StartsWith("7S1"))
                                {
                                    pl.Code = EPL201.FS_07S1;
                                    pl.s = pl.s.Substring(3);
                                }
                                else
                                {
                                    pl.Code = EPL201.FS_0;
                                }
                            }
                            break;
                        case 0x64://FS_d
                            MoveNext();
                            // s keeps the closing dot. Only "160." and "240." are accepted.
                            pl.s = GetToDot();
                            if (pl.s == "160.")
                            {
                                pl.Code = EPL201.FS_d160;
                            }
                            else if(pl.s == "240.")
                            {
                                pl.Code = EPL201.FS_d240;
                            }
                            else
                            {
                                throw (new PL201Exception("Parse Error [FS d" + pl.s + "]"));
                            }
                            break;

                        case 0x66://FS_f
                            MoveNext();
                            pl.Code = EPL201.FS_f;
                            // Reads up to and including the dot. No value check is made here; the
                            // same holds for FS h, m, w, p, ; and b below.
                            pl.s = GetToDot();
                            break;
                        case 0x68://FS_h
                            MoveNext();
                            pl.Code = EPL201.FS_h;
                            pl.s = GetToDot();
                            break;
                        case 0x6D://FS_m
                            MoveNext();
                            pl.Code = EPL201.FS_m;
                            pl.s = GetToDot();
                            break;
                        case 0x77://FS_w
                            MoveNext();
                            pl.Code = EPL201.FS_w;
                            pl.s = GetToDot();
                            break;

                        case 0x70://FS_p
                            MoveNext();
                            pl.Code = EPL201.FS_p;
                            pl.s = GetToDot();
                            break;
                        case 0x3B://FS_3b
                            MoveNext();
                            pl.Code = EPL201.FS_3B;
                            pl.s = GetToDot();
                            break;

                        case 0x74://FS_t
                            MoveNext();
                            pl.Code = EPL201.FS_t;
                            pl.s = GetToDot();
                            int t;
                            // FS t stores the negated number, read without its closing dot.
                            // Example: "12." gives d = -12. A value that does not parse as an
                            // integer gives 0.
                            pl.d = int.TryParse(pl.s.TrimEnd('.'), out t) ? -t : 0;
                            break;
                        case 0x62://FS_b
                            MoveNext();
                            pl.Code = EPL201.FS_b;
                            pl.s = GetToDot();
                            break;
                        default:
                            throw (new PL201Exception("Parse Error [FS 0x" + GetByte().ToString("X02") + "]"));
                    }
                    break;



                case 0x0D:  //CR
                    pl.Code = EPL201.CR;
                    MoveNext();
                    break;
                case 0x0A:  //LF
                    pl.Code = EPL201.LF;        // ESC 'T'のデフォルトは20
                    MoveNext();
                    // Copies the pitch in effect at this point, so each LF record shows its own
                    // spacing.
                    pl.d = this.m_nKaigyo120;
                    break;
                case 0x0C:  //FF
                    pl.Code = EPL201.FF;
                    MoveNext();
                    break;
                case 0x19:  //EM
                    pl.Code = EPL201.EM;
                    MoveNext();
                    break;
                // These control bytes have no handling of their own and go through the default
                // path like any other byte.
                case 0x0B:  //VT
                case 0x1A:  //SUB
                case 0x1D:  // GS
                case 0x1E:  //RS
                default:
                    {
                        byte s = GetByte();
                        // Bytes of 0x20 and above, except 0x7F, print. Bytes below 0x20, and 0x7F,
                        // become Ctrl records with the raw byte in h.
                        if ((s >= 0x20) && (s != 0x7F))
                        {
                            if (m_bIsKanji == false)
                            {
                                // ANK
                                pl.Code = EPL201.PrintA;
                                MoveNext();

                                pl.c = PL201N.jis2unicode(s);
                                pl.d = m_nBairitsu;

                            }
                            else
                            {
                                // 漢字
                                pl.Code = EPL201.PrintK;        // 着きは違うがPrintHと共通のclassを使う
                                MoveNext();
                                // The first byte is the high half. Example: 0x30 0x21 gives
                                // 0x3021. The second byte is read with no range check, and GetByte
                                // throws if it is past the end.
                                int intKanji = (s << 8) + GetByte();
                                MoveNext();
                                // Each 94-code row maps by offset into a table. Example: 0x2941 is
                                // offset 0x20 (32), which is the 33rd character of strK.
                                if ((0x2921 <= intKanji) && (intKanji <= 0x297E))
                                {
                                    pl.Code = EPL201.PrintH;
                                    const string strK = "！”＃＄％＆’（）＊＋，－．／０１２３４５６７８９：；＜＝＞？＠ＡＢＣＤＥＦＧＨＩＪＫＬＭＮＯＰＱＲＳＴＵＶＷＸＹＺ［￥］＾＿‘ａｂｃｄｅｆｇｈｉｊｋｌｍｎｏｐｑｒｓｔｕｖｗｘｙｚ｛｜｝～";
                                    pl.c = strK[intKanji - 0x2921];
                                    pl.d = m_nBairitsu;
                                }
                                else if ((0x2A21 <= intKanji) && (intKanji <= 0x2A7E))
                                {
                                    pl.Code = EPL201.PrintH;
                                    const string strK = "。「」、・ヲァィゥェォャュョッーアイウエオカキクケコサシスセソタチツテトナニヌネノハヒフヘホマミムメモヤユヨラリルレロワン゛゜ヰヱヮヵヶヴガギグゲゴザジズゼゾダヂヅデドバパビピブプベペボポ";
                                    pl.c = strK[intKanji - 0x2A21];
                                    pl.d = m_nBairitsu;
                                }
                                else if ((0x2B21 <= intKanji) && (intKanji <= 0x2B23))
                                {
                                    pl.Code = EPL201.PrintH;
                                    const string boldP = "　〝〟";
                                    pl.c = boldP[intKanji - 0x2B21];
                                    pl.d = m_nBairitsu;
                                }
                                else if ((0x2B24 <= intKanji) && (intKanji <= 0x2B6F))
                                {
                                    pl.Code = EPL201.PrintH;
                                    const string boldP = "─━│┃─━│┃─━│┃┌┌┌┏┐┐┐┓└└└┗┘┘┘┛├├├├┠├├┣┤┤┤┤┨┤┤┫┬┬┬┯┬┬┬┳┴┴┴┷┴┴┴┻┼┼┼┿┼┼┼╋┼┼┼┿┼┼┼╋";
                                    pl.c = boldP[intKanji - 0x2B24];
                                    pl.d = m_nBairitsu;
                                }
                                else if ((0x2C24 <= intKanji) && (intKanji <= 0x2C6F))
                                {
                                    // Same 76-entry table and offsets, but the record keeps the
                                    // PrintK code set above, unlike the ranges before it.
                                    const string strLine2 = "─━│┃─━│┃─━│┃┌┌┌┏┐┐┐┓└└└┗┘┘┘┛├├├├┠├├┣┤┤┤┤┨┤┤┫┬┬┬┯┬┬┬┳┴┴┴┷┴┴┴┻┼┼┼┿┼┼┼╋┼┼┼┿┼┼┼╋";
                                    pl.c = strLine2[intKanji - 0x2c24];
                                    pl.d = m_nBairitsu;
                                }
                                else
                                {
                                    // Codes outside these ranges are decoded through jis2unicode's
                                    // two-byte path.
                                    pl.c = PL201N.jis2unicode((uint)(intKanji));
                                    pl.d = m_nBairitsu;
                                }
                            }
                            break;
                        }
                        else
                        {
                            //コントロールコード
                            pl.Code = EPL201.Ctrl;
                            MoveNext();
                            pl.h = s;
                            break;
                        }
                    }
            }
            return pl;
        }

        /// <summary>
        /// Decodes bytes one at a time until a '.' comes out, and includes the dot in the result.
        /// If no dot comes before the readable end, GetByte throws.
        /// </summary>
        private string GetToDot()
        {
            string strResult = "";
            char pc;
            do
            {
                pc = PL201N.jis2unicode(GetByte());
                strResult += pc.ToString();
                MoveNext();
            }while(pc != '.');
            return strResult;
        }

        /// <summary>
        /// Overwrites strFileName with a Shift_JIS listing, one row per record in dt. Each row
        /// holds an 8-digit hex offset, the record's raw bytes in hex, the record text and a label
        /// from PL201Note. If strTitle is not empty it is written first.
        /// </summary>
        public void WriteToText(string strFileName, string strTitle = "")
        {
            // 出力ファイルをオープンする。
            using (StreamWriter sw = new StreamWriter(strFileName, false, Encoding.GetEncoding("shift_jis")))
            {
                PL201Note note = new PL201Note();

                // バイナリー部分の長さをもとめる
                int length = 0;
                for (int i = 0; i < dt.Count; i++)
                {
                    // A record's span ends where the next record starts, and the last one ends at
                    // the trailer. Example: records at 0, 3 and 10 in a 20-byte buffer with no
                    // trailer span 3, 7 and 10 bytes, so the hex column is 10 bytes wide.
                    int sublen = ((i + 1 < dt.Count) ? dt[i + 1].index : m_buf.Length - m_lastCut) - dt[i].index;
                    if (length < sublen)
                        length = sublen;
                }

                // ファイル名を書き込む
                if (strTitle.Length > 0)
                    sw.WriteLine(strTitle);

                // 1行毎に順番に出力する。
                for (int nCnt = 0; nCnt < dt.Count; nCnt++)
                {
                    PL201N pln = dt[nCnt];

                    sw.Write("{0:X08}  ", pln.index);

                    // バイナリ部分を書き込む
                    int lenTo = (nCnt + 1 < dt.Count) ? dt[nCnt + 1].index : m_buf.Length - m_lastCut;
                    int index = pln.index;
                    for (int i = 0; i < length; i++)
                    {
                        // Shorter records are padded with three spaces per missing byte, the same
                        // width as "XX ", so the text column lines up.
                        if (index + i < lenTo)
                            sw.Write("{0:X02} ", m_buf[index + i]);
                        else
                            sw.Write("   ");
                    }

                    // スペースを入れる
                    sw.Write(" ");

                    // テキスト部分を書き込む
                    sw.Write(pln.ToString().PadRight((pln.Code == EPL201.PrintK) ? 39 : 40));

                    // コメントを書き込む
                    sw.Write("; ");
                    // Every code Parse assigns has an entry in PL201Note, so this lookup finds a
                    // label for records Parse produced.
                    sw.Write(note[pln.Code]);

                    // 改行を書き込む
                    sw.Write("\r\n");
                }
            }
        }
    }

    /// <summary>
    /// One decoded command. Code is always set. c holds a printed character, d a numeric operand, h
    /// a raw or 16-bit operand, and s a text operand; any of these stays null when unused. index is
    /// the command's first byte, and stays -1 until Parse sets it.
    /// </summary>
    public class PL201N
    {
        public EPL201 Code;
        public string s;
        public char? c;
        public int? d;
        public int? h;
        public int index;

        public PL201N()
        {
            Code = EPL201.Null;
            s = null;
            c = null;
            d = null;
            h = null;
            index = -1;
        }

        /// <summary>
        /// Single bytes 0x0E, 0x0F and 0xE0 to 0xFF are returned as the char of the same value.
        /// Other single bytes are decoded as ISO-2022-JP text, and the first character is taken.
        /// Two-byte codes are wrapped in the escape sequences that switch into the two-byte set and
        /// back, so 0x3021 is decoded from 1B 24 42 30 21 1B 28 42.
        /// </summary>
        public static char jis2unicode(uint s) 
        {
            if (s < 0x100)
            {
                if ((0x0e <= s && s <= 0x0f) || (0xe0 <= s && s <= 0xff))
                        return (char)(s );
                return Encoding.GetEncoding("iso-2022-jp").GetChars(new byte[] { (byte)s, 0x00 })[0];
            }
            else
                return Encoding.GetEncoding("iso-2022-jp").
                    GetChars(new byte[] { 
                        0x1b, 0x24, 0x42, (byte)(s >> 8), 
                        (byte)(s & 0xff), 0x1b, 0x28, 0x42 })[0];
        }
        /// <summary>
        /// The first populated field in this order wins: c, then d with h, then d, then h, then s.
        /// Example: an FS t record holding s = "12." and d = -12 prints as "FS_t -12".
        /// </summary>
        public override string ToString()
        {
            if (c.HasValue)
                return string.Format("{0} '{1}'", this.Code, this.c);
            else if (d.HasValue && h.HasValue)
                return string.Format("{0} {1} {2:X02}", this.Code, this.d.Value, this.h.Value);
            else if (d.HasValue)
                return string.Format("{0} {1}", this.Code, this.d.Value);
            else if (h.HasValue)
                return string.Format("{0} {1:X02}", this.Code, this.h.Value);
            else if (s != null)
                return string.Format("{0} \"{1}\"", this.Code, this.s);
            else
                return string.Format("{0}", this.Code);
        }

    }

    /// <summary>
    /// Thrown for every parse failure. The message names the step or the byte that failed.
    /// </summary>
    public class PL201Exception : Exception
    {
        public PL201Exception(string str)
            : base(str)
        {
        }
    }

    /// <summary>
    /// Labels for each command code, used in the comment column of WriteToText. SortedList.Add
    /// throws on a repeated key, so each code can appear only once.
    /// </summary>
    public class PL201Note : SortedList<EPL201, string>
    {
        public PL201Note()
            {
                this.Add(EPL201.Null, "無効");
                this.Add(EPL201.End, "ファイルの終了"); // 独自

                this.Add(EPL201.CR, "復帰");
                this.Add(EPL201.LF, "改行");
                this.Add(EPL201.FF, "フォームフィード");
                this.Add(EPL201.EM, "同期コード");
                this.Add(EPL201.Ctrl, "コントロール・コード");
                this.Add(EPL201.PrintA, "ANK印字"); // 独自
                this.Add(EPL201.PrintK, "漢字印字"); // 独自
                this.Add(EPL201.PrintH, "2バイト半角印字"); // 独自

                this.Add(EPL201.US, "n行改行");
                this.Add(EPL201.ESC_00, "ドットスペース");
                this.Add(EPL201.ESC_01, "ドットスペース");
                this.Add(EPL201.ESC_02, "ドットスペース");
                this.Add(EPL201.ESC_03, "ドットスペース");
                this.Add(EPL201.ESC_04, "ドットスペース");
                this.Add(EPL201.ESC_05, "ドットスペース");
                this.Add(EPL201.ESC_06, "ドットスペース");
                this.Add(EPL201.ESC_07, "ドットスペース");
                this.Add(EPL201.ESC_08, "ドットスペース");
                this.Add(EPL201.ESC_25h, "[ESC][25h] ???");
                this.Add(EPL201.ESC_A, "1/6インチ改行モード");
                this.Add(EPL201.ESC_H, "HDパイカ");
                this.Add(EPL201.ESC_T, "n/120インチ改行モード");
                this.Add(EPL201.ESC_W, "16ビットドット列リピート");
                this.Add(EPL201.ESC_c_1, "初期状態にリセット");
                this.Add(EPL201.ESC_e, "縦横拡大率指定");
                this.Add(EPL201.ESC_K, "漢字(横印字)モード");
                this.Add(EPL201.ESC_F, "ドットアドレッシング");
                this.Add(EPL201.ESC_M, "ネイティブモード設定");
                this.Add(EPL201.ESC_X, "ライン付加モードの設定");
                this.Add(EPL201.ESC_Y, "アンダーライン、オーバーラインの解除");
                this.Add(EPL201.ESC__1, "アンダーラインの指定");
                this.Add(EPL201.ESC__2, "オーバーラインの指定");

                this.Add(EPL201.FS_04L, "付加ライン線種の指定");
                this.Add(EPL201.FS_04S, "漢字文字サイズの設定");
                this.Add(EPL201.FS_07S1, "1バイト文字サイズの設定");
                this.Add(EPL201.FS_02V, "???");
                this.Add(EPL201.FS_06M, "???");

                this.Add(EPL201.FS_0, "漢字文字サイズ");
                this.Add(EPL201.FS_A, "漢字文字幅3/20インチ、漢字文字サイズ10.5ポイント");
                this.Add(EPL201.FS_B, "漢字文字幅/20インチ、漢字文字サイズ10.5ポイント");
                this.Add(EPL201.FS_C, "漢字文字幅/20インチ、漢字文字サイズ10.5ポイント");
                this.Add(EPL201.FS_D, "漢字文字幅/20インチ、漢字文字サイズ10.5ポイント");
                this.Add(EPL201.FS_F, "漢字文字幅/20インチ、漢字文字サイズ10.5ポイント");
                this.Add(EPL201.FS_G, "漢字文字幅/20インチ、漢字文字サイズ10.5ポイント");
                this.Add(EPL201.FS_d160, "PC-PR201系エミュレーションモードの設定");
                this.Add(EPL201.FS_d240, "ページプリンタモードの設定");
                this.Add(EPL201.FS_f, "ホッパの切替");
                this.Add(EPL201.FS_h, "[FS][h] ???");
                this.Add(EPL201.FS_m, "文字の拡大率縮小率の指定");
                this.Add(EPL201.FS_w, "固定ドットスペース");
                this.Add(EPL201.FS_p, "2バイトコード文字の文字幅設定");
                this.Add(EPL201.FS_t, "縦方向オフセット量の設定");
                this.Add(EPL201.FS_3B, "縦棒 ???");
                this.Add(EPL201.FS_b, "水平方向座標指定 ???");
            }
    }
}
