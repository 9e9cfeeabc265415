/*
 * Imports one or more LAS point-cloud files chosen in a file dialog. Each file is read whole into
 * memory and its header fields are taken from fixed byte offsets; newer versions use a 64-bit
 * point count. PointRecordsFit checks that the point records lie inside the file, then each record
 * becomes a scaled coordinate, a grey colour from its intensity and a classification code. Points
 * are grouped by classification into separate point clouds named by getClassification. A file that
 * fails a check is reported and skipped, and the remaining files still import.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Collections.Generic;

namespace Corgi
{
    public class ImportLASCommand : Command
    {
        public ImportLASCommand()
        {
            Instance = this;
        }

        public static ImportLASCommand Instance
        {
            get; private set;
        }

        public override string EnglishName
        {
            get { return "ImportLAS"; }
        }

        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // BitConverter reads in machine byte order and LAS stores values little-endian, so the
            // decoding below is only correct on little-endian machines.
            if(BitConverter.IsLittleEndian == false)
            {
                RhinoApp.WriteLine("Big Endian Error");
                return Result.Failure;
            }
            RhinoApp.WriteLine("Importing .Las files", EnglishName);
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Multiselect = true;  //複数ファイルを開けるように設定
            DialogResult result = dlg.ShowDialog();
            if (result == DialogResult.OK)
            {
                string filepath;
                char[] signatureChars = new char[4];//  先頭4バイトLASF文字列のはずを読み取るため、
                string signature;
                uint offset = 0; // Offset to point data in first four bytes.
                int classificationOffset = 0;//分類データの位置を保持
                ulong pointNum = 0;
                char globalEncoding_1 = 'a';//globalEncodingの1バイト目
                char globalEncoding_2 = 'b';//globalEncodingの２バイト目
                short pointByteSize = 0;
                double scale_x = 1.0, scale_y = 1.0, scale_z = 1.0;

                double offset_x = 0.0, offset_y = 0.0, offset_z = 0.0;
                for (int i = 0; i < dlg.FileNames.Length; i++)
                {
                    filepath = dlg.FileNames[i];
                    byte[] valuesAsBytes = File.ReadAllBytes(filepath);
                    // 179 bytes covers the header up to the end of the Z offset double read at
                    // 171.
                    if (valuesAsBytes.Length < 179)
                    {
                        RhinoApp.WriteLine("invalid LAS header: " + filepath);
                        continue;
                    }
                    signatureChars[0] = (char)valuesAsBytes[0];//
                    signatureChars[1] = (char)valuesAsBytes[1];//
                    signatureChars[2] = (char)valuesAsBytes[2];//
                    signatureChars[3] = (char)valuesAsBytes[3];//
                    signature = new string(signatureChars);


                    // In the LAS header, bytes 24 and 25 hold the major and minor version numbers.
                    // The test below picks the newer layout for a minor number of 4 or more, or a
                    // major number of 2 or more.
                    globalEncoding_1 = (char)valuesAsBytes[24];
                    globalEncoding_2 = (char)valuesAsBytes[25];
                    offset = BitConverter.ToUInt32(valuesAsBytes, 96);  //データ本体におけるファイル先頭からのオフセットの変換
                    if (globalEncoding_1 >= 2 || globalEncoding_2 >= 4)
                    {
                        // The 64-bit point count starts at 247 and ends at byte 255, so a shorter
                        // file cannot hold it.
                        if (valuesAsBytes.Length < 255)
                        {
                            RhinoApp.WriteLine("invalid LAS header: " + filepath);
                            continue;
                        }
                        pointByteSize = (short)valuesAsBytes[104];  //ポイントデータ形式
                        pointByteSize = BitConverter.ToInt16(valuesAsBytes, 105);//  1データ（１点）のバイト数

                        pointNum = BitConverter.ToUInt64(valuesAsBytes, 247);//  格納されているポイントデータの総数 
                        // The X, Y and Z scale factors are three consecutive doubles from 131, and
                        // the X, Y and Z offsets follow at 155, 163 and 171.
                        scale_x = BitConverter.ToDouble(valuesAsBytes, 131 + 0);
                        scale_y = BitConverter.ToDouble(valuesAsBytes, 131 + 8);
                        scale_z = BitConverter.ToDouble(valuesAsBytes, 131 + 16);

                        offset_x = BitConverter.ToDouble(valuesAsBytes, 155);
                        offset_y = BitConverter.ToDouble(valuesAsBytes, 163);
                        offset_z = BitConverter.ToDouble(valuesAsBytes, 171);

                    }
                    else
                    {
                        pointByteSize = (short)valuesAsBytes[104];  //ポイントデータ形式
                        pointByteSize = BitConverter.ToInt16(valuesAsBytes, 105);//  1データ（１点）のバイト数
                        // Older headers keep the point count as 32 bits at 107; that is the only
                        // read that differs between the two branches.
                        pointNum = BitConverter.ToUInt32(valuesAsBytes, 107);//  格納されているポイントデータの総数 
                        scale_x = BitConverter.ToDouble(valuesAsBytes, 131 + 0);
                        scale_y = BitConverter.ToDouble(valuesAsBytes, 131 + 8);
                        scale_z = BitConverter.ToDouble(valuesAsBytes, 131 + 16);

                        offset_x = BitConverter.ToDouble(valuesAsBytes, 155);
                        offset_y = BitConverter.ToDouble(valuesAsBytes, 163);
                        offset_z = BitConverter.ToDouble(valuesAsBytes, 171);
                    }

                    // Checked before allocating, so a header that claims more points than the file
                    // holds is rejected instead of failing partway through decoding.
                    if (!PointRecordsFit(valuesAsBytes, offset, pointByteSize, pointNum))
                    {
                        RhinoApp.WriteLine("invalid LAS point data: " + filepath);
                        continue;
                    }

                    // These three parallel arrays get one slot per point, each filled at index j
                    // by the decoding loop.
                    Rhino.Geometry.Point3d[] ptrs = new Point3d[pointNum];
                    System.Drawing.Color[] cols = new System.Drawing.Color[pointNum];

                    int[] classifications = new int[pointNum];

                    // Formats 0 to 5 pack the classification into the byte at record offset 15.
                    // Format 6 and any higher or unknown value read a whole classification byte at
                    // 16.
                    switch (valuesAsBytes[104])//  ポイントデータ形式
                    {
                        case 0://point format 0-5
                        case 1:
                        case 2:
                        case 3:
                        case 4:
                        case 5:
                            classificationOffset= 15;
                            for (int j = 0; j < ptrs.Length; j++)
                            {

                                // X, Y and Z are signed 32-bit integers at the start of every
                                // record, read relative to the current record's offset.
                                long p_x = BitConverter.ToInt32(valuesAsBytes, (int)offset);//
                                long p_y = BitConverter.ToInt32(valuesAsBytes, (int)offset + 4);//
                                long p_z = BitConverter.ToInt32(valuesAsBytes, (int)offset + 8);//

                                // Real coordinate = scale × raw + offset, so scale 0.01, raw 12345
                                // and offset 500 give 623.45.
                                double converted_point_x = scale_x * p_x + offset_x;
                                double converted_point_y = scale_y * p_y + offset_y;
                                double converted_point_z = scale_z * p_z + offset_z;
                                //ここでpoint3dの値にスケールを掛け合わせる必要あり
                                    
                                int intensity = (int)((double)BitConverter.ToUInt16(valuesAsBytes, (int)offset + 12) / 65536 * 255);
                                // Intensity is scaled from 16 bits to 0–255, so 32768 becomes 127
                                // and 65535 becomes 254.
                                if (intensity < 0)
                                {
                                    intensity = 0;
                                }
                                else if (255 < intensity)
                                {
                                    intensity = 255;
                                }
                                // In these formats the low five bits hold the class and the upper
                                // three are flags, so the mask turns byte 0x42 into class 2.
                                int classification = valuesAsBytes[offset + classificationOffset] & 0x1F;
                                ptrs[j] = new Point3d(converted_point_x, converted_point_y, converted_point_z
                                                        
                                                        );
                                cols[j] = System.Drawing.Color.FromArgb(intensity, intensity, intensity);

                                //ここで分類を格納する
                                classifications[j] = classification;
                                // Advancing by the record length rather than by the bytes read
                                // steps over any extra fields in each record.
                                offset += (uint)pointByteSize;

                            }

                            break;


                        case 6://point format 6 and later
                        default:
                            classificationOffset = 16;
                            for (int j = 0; j < ptrs.Length; j++)
                            {
                                long p_x = BitConverter.ToInt32(valuesAsBytes, (int)offset);//
                                long p_y = BitConverter.ToInt32(valuesAsBytes, (int)offset + 4);//
                                long p_z = BitConverter.ToInt32(valuesAsBytes, (int)offset + 8);//

                                double converted_point_x = scale_x * p_x + offset_x;
                                double converted_point_y = scale_y * p_y + offset_y;
                                double converted_point_z = scale_z * p_z + offset_z;
                                //ここでpoint3dの値にスケールを掛け合わせる必要あり
                                    
                                int intensity = (int)((double)BitConverter.ToUInt16(valuesAsBytes, (int)offset + 12) / 65536 * 255);
                                if (intensity < 0)
                                {
                                    intensity = 0;
                                }
                                else if (255 < intensity)
                                {
                                    intensity = 255;
                                }
                                // The whole byte is used, so codes up to 255 can appear here;
                                // codes not listed in getClassification are named Reserved.
                                int classification = valuesAsBytes[offset + classificationOffset];

                                ptrs[j] = new Point3d(converted_point_x, converted_point_y, converted_point_z);
                                cols[j] = System.Drawing.Color.FromArgb(intensity, intensity, intensity);

                                //ここで分類を格納する
                                classifications[j] = classification;

                                offset += (uint)pointByteSize;
                            }
                            break;

                    }


                    RhinoApp.WriteLine("import " + filepath);
                    RhinoApp.WriteLine("pointCount = " + pointNum.ToString());

                    //ハッシュセッを利用して、pointcloudが含む分類用関数を作ってカウントする
                    var hashsetClassification = new HashSet<int>(classifications);
                    // Each distinct code yields one point cloud, in HashSet order, which is not
                    // sorted.
                    int[] uniqueClassifications = new int[hashsetClassification.Count];
                    hashsetClassification.CopyTo(uniqueClassifications);//ハッシュセットの要素のコピーの配列生成


                    for (int h = 0; h < uniqueClassifications.Length; h++)
                    {
                        //ここの座標を分類ごとにPointCloudに格納して、レイヤーを生成する

                        List<Point3d> resPoint = new List<Point3d>();
                        List<Color> resCol = new List<Color>();



                        // Every point is scanned once per distinct class, so the work grows with
                        // points times classes.
                        for (int p = 0; p < classifications.Length; p++)
                        {
                            //　分類チェック

                            if (uniqueClassifications[h] == classifications[p])
                            {
                                resPoint.Add(ptrs[p]);
                                resCol.Add(cols[p]);
                            }
                        }

                        //分岐した点群をポイントクラウドに格納

                        var pc = new PointCloud(resPoint);
                        // resCol was filled in the same order as resPoint, so index pci pairs each
                        // point with its colour.
                        for (int pci = 0; pci < pc.Count; pci++)
                        {
                            pc[pci].Color = resCol[pci];
                        }

                        //オブジェクト属性を生成
                        var attribute = new ObjectAttributes();
                        // The cloud is named after its class label, so codes that map to Reserved
                        // give clouds with the same name.
                        attribute.Name = getClassification(uniqueClassifications[h]);




                        // Each cloud goes into the active document with only its name set in the
                        // attributes.
                        Rhino.RhinoDoc.ActiveDoc.Objects.AddPointCloud(pc, attribute);
                    }
                }


            }
            else
            {
                // A Cancel result returns Cancel; any other non-OK dialog result counts as a
                // failure.
                if (result == DialogResult.Cancel)
                {
                    return Result.Cancel;
                }
                else
                {
                    return Result.Failure;
                }
            }



            //ドキュメント描画を戻す

            doc.Views.RedrawEnabled = true;

            //ドキュメントを再描画
            doc.Views.Redraw();

            RhinoApp.WriteLine("Las file imported");


            return Result.Success;
        }


        /// <summary>
        /// Returns whether count records of recordSize bytes, starting at offset, fit in the buffer
        /// far enough to read every field up to and including the classification byte. It compares
        /// the last record's start with the space left after one read, which avoids multiplying
        /// count by recordSize. Example: 1000 bytes, offset 227, record size 20, format 0 give
        /// readSize 16 and available 773; (773−16)/20 = 37, so up to 38 records pass, and the 38th
        /// starts at 967 and ends its reads at byte 982.
        /// </summary>
        private static bool PointRecordsFit(byte[] data, uint offset, short recordSize, ulong count)
        {
            // A zero or negative record length, or a data offset past the end of the buffer, can
            // never be read.
            if (recordSize <= 0 || offset > (ulong)data.LongLength)
                return false;
            if (count == 0)
                return true;
            // Uses the same 15/16 classification offset as the decoding switch, plus one byte for
            // the classification byte itself.
            ulong readSize = (ulong)((data[104] <= 5 ? 15 : 16) + 1);
            ulong available = (ulong)data.LongLength - offset;
            if (available < readSize)
                return false;
            return count - 1 <= (available - readSize) / (ulong)recordSize;
        }

        /// <summary>
        /// Maps a classification code to a display name; codes 8 and 12 and every unlisted code
        /// return Reserved.
        /// </summary>
        private string getClassification(int classification)
        {
            switch (classification)
            {
                case 0:
                    return "Never classified";
                case 1:
                    return "Unclassified";
                case 2:
                    return "Ground";
                case 3:
                    return "Low Vegetation";
                case 4:
                    return "Medium Vegetation";
                case 5:
                    return "High Vegetation";
                case 6:
                    return "Building";
                case 7:
                    return "Low Point (noise)";
                case 8:
                    return "Reserved";
                case 9:
                    return "Water";
                case 10:
                    return "Rail";
                case 11:
                    return "Road Surface";
                case 12:
                    return "Reserved";
                case 13:
                    return "Wire-Guard";
                case 14:
                    return "Wire-Conductor";
                case 15:
                    return "Transmission Tower";
                case 16:
                    return "Wire-structure Connector";
                case 17:
                    return "Bridge Deck";
                case 18:
                    return "High Noise";

                default:
                    return "Reserved";

            }

        }
    }
}
