using System.Collections.Generic;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business
{
    /// <summary>
    /// One settings profile for the shift module, stored as a named entry under
    /// DEFAULT_CATEGORY_NAME; every setter marks the entity dirty.
    /// </summary>
    public class ShiftSettingsProfileDB : XmlEntityBase<ShiftSettingsProfileDB>
    {
        public static string DEFAULT_CATEGORY_NAME = "shift-settings";

        private const string NameField = "Name";
        /// <summary>
        /// The default name is translated at construction, so an unsaved profile carries the
        /// current UI language's text.
        /// </summary>
        protected string name = Translator.GetString("Default Profile");
        /// <summary>
        /// Payment type, entity and transfer entity all default to id 1 when no stored profile
        /// exists.
        /// </summary>
        private long shiftDefaultPaymentType = 1;
        private long shiftEntity = 1;
        private long shiftTransferEntity = 1;
        private bool shiftEnable = true;
        private bool allowCloseWithOpenTable = true;
        private bool allowPrintInOpenShift = true;
        private bool alert24Hours;
        private List<string> shiftEnablePrintsAtClose = new List<string>();
        private static ShiftSettingsProfileDB shiftProfile;
        /// <summary>
        /// Holds the last lookup made by GetByName; it is overwritten on every call.
        /// </summary>
        private ShiftSettingsProfileDB[] profiles;
        private List<long> shiftPaymentsTypesEnable;
        private bool showTotalClear;
        private bool transferWithdrawal;

        public ShiftSettingsProfileDB()
        {
            // Starts empty so CurrentProfile can iterate it on a freshly created profile without a
            // null check.
            shiftPaymentsTypesEnable = new List<long>();
        }

        /// <summary>
        ///     Obtiene o establece el nombre propio del perfil de comportamiento
        /// </summary>
        [DbColumn(NameField)]
        public string Name
        {
            get => name;
            set
            {
                name = value;
                isDirty = true;
            }
        }

        /// <summary>
        ///     Obtiene o establece el identif de la utilidad que tendra las transferencias de entrada y salida de caja
        /// </summary>
        [DbColumn("ShiftTransferEntity")]
        public long ShiftTransferEntity
        {
            get => shiftTransferEntity;
            set
            {
                shiftTransferEntity = value;
                isDirty = true;
            }
        }

        [DbColumn("ShiftEntity")]
        public long ShiftEntity
        {
            get => shiftEntity;
            set
            {
                shiftEntity = value;
                isDirty = true;
            }
        }

        /// <summary>
        ///     Obtiene o establece los metodos de pago activos en el modulo de turnos y que son soportados en el retiro de cambio
        /// </summary>
        [DbColumn("ShiftPaymentsTypesEnable")]
        public List<long> ShiftPaymentsTypesEnable
        {
            get => shiftPaymentsTypesEnable;
            set
            {
                shiftPaymentsTypesEnable = value;
                isDirty = true;
            }
        }

        /// <summary>
        ///     Obtiene o establece el tipo de pago por defecto que estara seleccionado en el modulo de turnos
        /// </summary>
        [DbColumn("ShiftDefaultPaymentType")]
        public long ShiftDefaultPaymentType
        {
            get => shiftDefaultPaymentType;
            set
            {
                shiftDefaultPaymentType = value;
                isDirty = true;
            }
        }

        /// <summary>
        ///     Obtiene o establece si el modulo de turnos esta activo en caja y todas sus operaciones posibles
        /// </summary>
        [DbColumn("ShiftEnable")]
        public bool ShiftEnable
        {
            get => shiftEnable;
            set
            {
                shiftEnable = value;
                isDirty = true;
            }
        }

        /// <summary>
        ///     Obtiene o establece si el turno debe cerrarse teniendo mesas abiertas
        /// </summary>
        [DbColumn("AllowCloseWithOpenTable")]
        public bool AllowCloseWithOpenTable
        {
            get => allowCloseWithOpenTable;
            set
            {
                allowCloseWithOpenTable = value;
                isDirty = true;
            }
        }

        /// <summary>
        ///     Obtiene o establece si se desea imprimir alerta cada 24 horas en la apertura de turnos
        /// </summary>
        [DbColumn("Alert24Hours")]
        public bool Alert24Hours
        {
            get => alert24Hours;
            set
            {
                alert24Hours = value;
                isDirty = true;
            }
        }

        /// <summary>
        ///     Obtiene o establece si se debe mostrar  el saldo consolidado en la aperura de turnos
        /// </summary>
        [DbColumn("ShowTotalClear")]
        public bool ShowTotalClear
        {
            get => showTotalClear;
            set
            {
                showTotalClear = value;
                isDirty = true;
            }
        }

        /// <summary>
        ///     Obtiene o establece si se debe descontar al saldo final, el dinero que se retira de caja
        /// </summary>
        [DbColumn("TransferWithdrawal")]
        public bool TransferWithdrawal
        {
            get => transferWithdrawal;
            set
            {
                transferWithdrawal = value;
                isDirty = true;
            }
        }

        /// <summary>
        ///     Obtiene o establece si se debe permitir imprimir un ticket de resumen cuando el turno esta abierto
        /// </summary>
        [DbColumn("AllowPrintInOpenShift")]
        public bool AllowPrintInOpenShift
        {
            get => allowPrintInOpenShift;
            set
            {
                allowPrintInOpenShift = value;
                isDirty = true;
            }
        }

        /// <summary>
        ///     Obtiene o establece los prints que deben imprimirse automaticamente al cerrar el turno
        /// </summary>
        [DbColumn("ShiftEnablePrintsAtClose")]
        public List<string> ShiftEnablePrintsAtClose
        {
            get => shiftEnablePrintsAtClose;
            set
            {
                shiftEnablePrintsAtClose = value;
                isDirty = true;
            }
        }

        /// <summary>
        ///     Obtiene la lista en cache de los metodos de pago activos en el turno actual
        /// </summary>
        public List<PaymentType> ShiftPaymentsTypesEnableCache { get; set; }

        /// <summary>
        /// Not persisted: it has no DbColumn attribute.
        /// </summary>
        public bool UsePaymentTypesEnable { get; set; }

        /// <summary>
        ///     Inicializa el perfil actual
        /// </summary>
        public void InitAccountingProfile()
        {
            // Loads the profile named by the local settings, or a new default one if that name is
            // not stored.
            var profile = LoadCurrentProfile();
            // Writes the profile back under its own name, which creates it when it did not exist
            // yet.
            CustomConfig.CommitChanges(new[] { profile, null, null }, ShiftSettingsProfileDB.DEFAULT_CATEGORY_NAME, profile.Name);
            var profileLocal = ShiftLocalProfile.DefaultName;
            // Re-points the local settings at the name just written, which changes it when a
            // default profile was created.
            profileLocal.DBProfileName = profile.Name;
            profileLocal.CommitChanges();
        }

        /// <summary>
        ///     obtiene el perfil por el nombre del mismo
        /// </summary>
        /// <returns></returns>
        public ShiftSettingsProfileDB GetByName(string pName)
        {
            profiles = CustomConfig.Get<ShiftSettingsProfileDB>(ShiftSettingsProfileDB.DEFAULT_CATEGORY_NAME, pName);
            ShiftSettingsProfileDB profile = null;

            // A missing or empty result gives a fresh default profile rather than null, so callers
            // never see null here.
            if (profiles == null || profiles.Length < 1)
                profile = new ShiftSettingsProfileDB();
            else
                profile = profiles[0];

            return profile;
        }

        /// <summary>
        ///     carga el perfil actual
        /// </summary>
        /// <returns></returns>
        public ShiftSettingsProfileDB LoadCurrentProfile()
        {
            return GetByName(CurrentProfileName());
        }

        /// <summary>
        ///     Obtiene el perfil actual y refresca los datos de la base
        /// </summary>
        /// <returns></returns>
        public static ShiftSettingsProfileDB CurrentProfile(bool forceReload = false)
        {
            // The loaded profile is kept in a static and shared by all callers until reload is
            // requested.
            if (forceReload || shiftProfile == null)
            {
                // Loads directly rather than through GetByName, so the static cache and the
                // instance profiles field stay separate.
                var pName = ShiftLocalProfile.DefaultName.DBProfileName;
                var profiles =CustomConfig.Get<ShiftSettingsProfileDB>(ShiftSettingsProfileDB.DEFAULT_CATEGORY_NAME, pName);

                if (profiles == null || profiles.Length == 0)
                    shiftProfile = new ShiftSettingsProfileDB();
                else
                    shiftProfile = profiles[0];
            }

            // Rebuilt on every call, even when the profile came from the static cache, so it
            // follows the current PaymentType cache.
            shiftProfile.ShiftPaymentsTypesEnableCache = new List<PaymentType>();
            foreach (var item in shiftProfile.ShiftPaymentsTypesEnable)
                shiftProfile.ShiftPaymentsTypesEnableCache.Add(PaymentType.Cache.GetById(item));

            return shiftProfile;
        }

        /// <summary>
        ///     Crea un nuevo perfil en la base de datos
        /// </summary>
        /// <param name="pName"></param>
        public void CreateAccountingDBProfile(string pName)
        {
            // A new profile with all default settings, Id fixed to 1, stored under pName.
            var profile = new ShiftSettingsProfileDB();
            profile.Id = 1;
            profile.Name = pName;
            CustomConfig.CommitChanges(new[] { profile, null, null }, ShiftSettingsProfileDB.DEFAULT_CATEGORY_NAME, pName);
        }

        public ShiftSettingsProfileDB SaveCurrentProfile()
        {
            // Always stores under the name from the local settings, not under this.Name.
            CustomConfig.CommitChanges(new[] { this, null, null }, ShiftSettingsProfileDB.DEFAULT_CATEGORY_NAME, CurrentProfileName());
            return this;
        }

        public string[] ProfileList()
        {
            return CustomConfig.GetAllProfiles(DEFAULT_CATEGORY_NAME);
        }

        public string CurrentProfileName()
        {
            return ShiftLocalProfile.DefaultName.DBProfileName;
        }
    }
}
