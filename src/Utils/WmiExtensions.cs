/*
 * Derives a machine identifier from board and processor data read through WMI. Initialize waits on
 * a background thread for a form, then runs the licence check on the UI thread. The check computes
 * days left from a trial start file or an expiry date, may show a one-time trial message, and
 * warns or closes the form. The remaining members read licence settings from Constants.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CommonResource.Forms;

namespace CommonResource.Utils
{
    public static class WmiExtensions
    {
        private static byte[] _id;
        private static string _hexId;

        internal static string HexId
        {
            get
            {
                // Yields 32 uppercase hex characters: the 16-byte hash with BitConverter's dashes
                // removed.
                return _hexId ?? (_hexId = BitConverter.ToString(Id).Replace("-", ""));
            }
        }
        internal static byte[] Id
        {
            get
            {
                if (_id != null) return _id;
                // Computed once per process and then cached; a missing WMI value adds an empty
                // string rather than failing.
                var str = "pat_hcam5upeг" + Value("Win32_BaseBoard", "Manufacturer") + "-" + Value("Win32_BaseBoard", "SerialNumber") + "-" + Value("Win32_Processor", "ProcessorId");
                return _id = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(str));
            }
        }
        private static string Value(string cls, string prop)
        {
            // Takes the first instance whose property is non-empty, or "" when none has it.
            return new ManagementClass(cls).GetInstances().OfType<ManagementObject>().Select(o => o[prop]?.ToString()).FirstOrDefault(s => !string.IsNullOrEmpty(s)) ?? "";
        }
        public static void Initialize()
        {
            new Thread(() =>
            {
                try
                {
                    Form mainForm;
                    do
                    {
                        // Polls every 500 ms until some form is open and takes the last one
                        // listed. Invoke then runs the check on that form's thread.
                        Thread.Sleep(500);
                        mainForm = Application.OpenForms.OfType<Form>().LastOrDefault();
                    } while (mainForm == null);
                    mainForm.Invoke(new Action(() =>
                    {

                        byte[] id = Id;
                        if (Constants.TrialPeriod != null)
                        {
                            // The name is hex characters 8 to 23 of HexId in reverse order, so it
                            // stays fixed for each machine.
                            var fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Cache", new string(HexId.Substring(8, 16).Reverse().ToArray()));
                            try
                            {
                                Path.GetDirectoryName(fileName).EnsureDirectory();
                                if (!File.Exists(fileName))
                                {
                                    Constants.DaysLeft = Constants.TrialPeriod.Value;
                                    // Builds sixteen bytes: a random double followed by today's
                                    // day count since DateTime.MinValue. Written byte i is plain
                                    // byte (i+5) mod 16 XOR hash byte i.
                                    var buf = BitConverter.GetBytes(new Random().NextDouble()).Concat(BitConverter.GetBytes((long)(DateTime.Today - DateTime.MinValue).TotalDays)).ToArray();
                                    File.WriteAllBytes(fileName, buf.Select((b, i) => (byte)(buf[(i + 5) % 16] ^ id[i])).ToArray());
                                }
                                else
                                {
                                    var buf = File.ReadAllBytes(fileName);
                                    var buf2 = new byte[16];
                                    for (int i = 0; i < 16; ++i)
                                    {
                                        // Reverses the write, so bytes 8 to 15 again hold the
                                        // start day count.
                                        buf2[(i + 5) % 16] = (byte)(buf[i] ^ id[i]);
                                    }
                                    var date = DateTime.MinValue.AddDays(BitConverter.ToInt64(buf2, 8));
                                    // With a 30-day trial started 10 days ago this gives 20. A
                                    // file shorter than 16 bytes throws and leaves zero days.
                                    Constants.DaysLeft = (int)(date.AddDays(Constants.TrialPeriod.Value) - DateTime.Today).TotalDays;
                                }
                            }
                            catch
                            {
                                Constants.DaysLeft = 0;
                            }
                        }
                        else if (Constants.ExpirationDate != null)
                        {
                            var date = Constants.ExpirationDate.Value;
                            Constants.DaysLeft = (int)(date.Date - DateTime.Today).TotalDays;
                        }
                        Paths.CfgPath.EnsureDirectory();
                        var trialFlag = Path.Combine(Paths.CfgPath, "msg1.flg");
                        // The flag file is written before the dialog opens, so the message appears
                        // at most once for each configuration folder.
                        if (Constants.ShowTrialMessage && Constants.HardwareIDs == null && Constants.CanonSerials == null && !File.Exists(trialFlag))
                        {
                            File.WriteAllText(trialFlag, "");
                            new FormTrial().ShowDialog(mainForm);
                        }
                        // Counts as expired when a hardware list exists without this machine's
                        // HexId, or when days left is zero or less. A null list is not a mismatch.
                        if (Constants.HardwareIDs?.Contains(HexId) == false || Constants.DaysLeft <= 0)
                        {
                            MessageBox.Show(mainForm, "Your RenlaDex software has expired", "Licensing", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            mainForm.Close();
                        }
                        else if (Constants.DaysLeft <= 7)
                        {
                            // Exactly one day left gives "1 day"; more gives "days".
                            MessageBox.Show(mainForm, $"Your RenlaDex software will expire in {Constants.DaysLeft} day{(Constants.DaysLeft > 1 ? "s" : "")}", "Licensing", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }));
                }
                catch
                {
                }
            }) { IsBackground = true }.Start();
        }
        /// <summary>
        /// With no serial list every serial is accepted; otherwise the serial must be in the list.
        /// </summary>
        public static bool Verify(string s)
        {
            return Constants.CanonSerials?.Contains(s) != false;
        }
        public static bool VoiceEnabled => Constants.VoiceCommands;
        public static bool PedalsEnabled => Constants.PedalCommands;
        public static int? TrialDays
        {
            get
            {
                return Constants.TrialPeriod == null ? (int?)null : Constants.DaysLeft;
            }
        }
    }
}
