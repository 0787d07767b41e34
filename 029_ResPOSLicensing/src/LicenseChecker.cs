/*
 * Loads signed license files from the assembly's folder into a lazily created singleton, builds a
 * HardwareInformation for this machine, and checks that at least one license matches it.
 * VerifyLicense throws LicensingException when hardware data is missing, when there are no
 * licenses, or when none matches. OnServerStarting catches that exception, shows a registration
 * dialog, and verifies again if the user confirms. The first stored license is the primary one:
 * only it feeds IsAllowed and Organization, and SetLicense replaces the whole list with a single
 * verified license.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ResPOS.Server;
using System.Reflection;
using System.Reflection.Emit;
using ResUtils;
using ResPOS.Server.POSData.Shared;
using System.Windows.Forms;
using System.Threading;
using ResPOS.Client.GUI;

namespace ResPOS.Licensing
{
    public class LicenseChecker
    {
        internal readonly HardwareInformation HWID;
        /// <summary>
        /// ExecutionAndPublication runs the private constructor once, even when several threads ask
        /// for Instance at the same time.
        /// </summary>
        private static readonly Lazy<LicenseChecker> _instance = new Lazy<LicenseChecker>(()=>(new LicenseChecker()),LazyThreadSafetyMode.ExecutionAndPublication).GetValueInBackground();
        public static readonly string LicenseFileExtention = "resposlicense";

        internal License License
        {
            // Returns null when no license was loaded, which is why Organization checks for null.
            get { return _licenses.FirstOrDefault(); }
            set { _licenses.Clear(); _licenses.Add(value); }
        } //Didn't use a dictionary to preserve the license "order" (1st license is a primary license so on...)

        /// <summary>
        /// Runs before any instance exists. It compares the lowercase hex of the assembly's public
        /// key with a fixed value and ends the process at once on mismatch.
        /// </summary>
        static LicenseChecker()
        {
            var key = Assembly.GetExecutingAssembly().GetName().GetPublicKey();
            var KeyStr = BitConverter.ToString(key).Replace("-", "").ToLower();
            if (KeyStr!="002400000480000094000000060200000024000052534131000400000100010061c6b385cd94651bbf3c411f4b4c5ed240ac15931ef20de51e306addc3015077b1a0d4b6888e2e40685e07f9261022a20c7f88d6b3b9a7d604e71710d8e5101220bc19798bcff0f049c94e94ba5cd515af01ababaa46ac02d9d191151e2d3a802321d7d7da7cc053df3d4c759f433e77079bc9a6c73e7d697255593ae5ddc895") //Anti-hijack
                Environment.FailFast("Аааааааааааааа, паламали, сволачи!!!111");
        }
       
        List<License> _licenses = new List<License>();

        private LicenseChecker()
        {
            try
            {
                // Only files with the license extension are read. Files that LoadFromFile returns
                // null for, or whose signature fails, are dropped, and file order is kept.
                var files =Directory.GetFiles(LicenseDirectory, "*."+LicenseFileExtention);
                var licenses = from d in
                    (from f in files select new{ file =f, L=License.LoadFromFile(f)}).Where(d => d.L != null)
                    where extention_methods.CheckSignature(d.L)
                    select  d.L;
                   

                // ToList finishes before AddRange, so any exception while reading leaves the list
                // empty rather than partly filled.
                _licenses.AddRange(licenses.ToList());
            }
            catch (Exception e)
            {
            }

            try
            {
                // If hardware detection throws, HWID stays null, and VerifyLicense reports that
                // later.
                HWID = new HardwareInformation();
            }
            catch (Exception e)
            {
            }
        }
        public static LicenseChecker Instance { get { return _instance.Value; } }

        public static string LicenseDirectory { get { return Path.GetDirectoryName(typeof(LicenseChecker).Assembly.Location); } }

        public static void VerifyLicense()
        {
            VerifyLicense(Instance._licenses);

        }
        
        /// <summary>
        /// Checks one license against this machine without storing it.
        /// </summary>
        internal static void VerfifyLicense(License L)
        {
            
            VerifyLicense(new[] { L });

        }

        /// <summary>
        /// A license passes when every hardware field it sets matches. For example, a license with
        /// only MACAddress set passes if any adapter MAC is equal to it. A license with no fields
        /// set passes on any machine, because All over an empty sequence is true.
        /// </summary>
        private static void VerifyLicense(IEnumerable<License> licenses)
        {
            if (Instance.HWID == null)
                throw new LicensingException("Неизвестная ошибка при получении информации об оборудовании");
            if (!licenses.Any())
                throw new LicensingException("Лицензия не обнаружена");
            if (!licenses.Any(l => Instance.check_hw(l).All(chk=>chk)))
                throw new LicensingException("Привязка к железу: оборудование не соответствует лицензии");
        }

        private IEnumerable<bool> check_hw(License L)
        {
            // Each non-null license field yields one result. Null fields yield nothing, so they
            // are skipped rather than counted as failures.
            if(L.SMBIOS_UUID != null)
                yield return HWID.SMBIOS_UUID==null?false:L.SMBIOS_UUID == HWID.SMBIOS_UUID;

            if (L.Processor_ID != null)
                yield return HWID.Processor_ID.Any(id => L.Processor_ID == id);

            if (L.HddSerial != null)
                yield return HWID.HddSerial.Any(sn => L.HddSerial == sn);

            if (L.HddSignature != null)
                yield return HWID.HddSignature.Any(s => L.HddSignature == s);

            if (L.MACAddress != null)
                yield return HWID.MACAddresses.Any(m => m == L.MACAddress);

        }

        [System.Reflection.Obfuscation]
        public static bool IsAllowed(int ТипПО)
        {
            // Type 255 is accepted without touching Instance. Any other value is checked against
            // the primary license.
            return ТипПО == 255 || // В 99% случаев метод вызывается для определении наличия ЗМП, поэтому проверим его в первую очередь
                   Instance.isAllowed(ТипПО);
       }
        private bool isAllowed(int ТипПО)
        {
            // A primary license with no SupportedPOSType allows every type.
            return License.SupportedPOSType == null ||
                   License.SupportedPOSType.Any(postype => postype == ТипПО);
        }

        public static void OnServerStarting()
        {
            _onServerStarting();
        }
        private static void _onServerStarting()
        {
            try
            {
                VerifyLicense();
                
            }
            catch (LicensingException E)
            {
                // Only licensing failures open the wizard; other exceptions propagate to the
                // caller.
                _showWizard(E);
            }
        }

        static void _showWizard(LicensingException E)
        {
           
            try
            {
                Form F = (Form)Activator.CreateInstance(typeof(RegisterForm), E);
                // result starts at 0, so it differs from OK unless the dialog sets it.
                int result = (int)Activator.CreateInstance(typeof(int));
                // Send runs the dialog on the current context and waits for it, so result is set
                // before the check below.
                SynchronizationContext.Current.Send(d => result = (int)F.ShowDialog(), "Фхтагн!");
                if (result == (int)DialogResult.OK)
                {
                    // After OK, the stored list is verified again. Any other dialog result becomes
                    // OperationCanceledException.
                    VerifyLicense();

                }
                else
                    throw new OperationCanceledException();
            }
            catch (Exception)
            {
                
                throw;
            }
           
        }

        public static void Init()
        {
            _init();
        }
        private static void _init()
        {
            try
            {
                throw new SystemException("нет никакой ошибки");
            }
            catch (SystemException)
            {
            }
        }

        internal static void SetLicense(License L)
        {
            // Verification comes first, so a failing license throws and the stored list stays
            // unchanged.
            VerfifyLicense(L);
            Instance.License = L;

        }
    
        public static string Organization { get { return Instance.License != null ? Instance.License.Organization : null; }  }

        /// <summary>
        /// E may be null and is passed to the form constructor as it is.
        /// </summary>
        public static void RunWizard(LicensingException E=null)
        {
            _showWizard(E);
        }
    }

    public class LicensingException : Exception
    {
        public LicensingException(string p) : base(p) { }
    }
}
