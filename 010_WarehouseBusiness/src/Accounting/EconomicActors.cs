using System;

namespace Warehouse.Business.Accounting
{
    /// <summary>
    /// The organism's actors and their ESFF code — the single source of the coding. The full
    /// subaccount is the control code joined to the actor's code.
    ///
    /// The codes: 0010 the organism itself · 0020 other state entities · 0030 abroad ·
    /// 0040 within the business group · 0050 cooperative sector · 0060 natural persons ·
    /// 0099 other.
    /// </summary>
    public static class EconomicActors
    {
        /// <summary>The legal actor kinds, in the order of the 2026 denomination table.</summary>
        public static readonly EconomicActor[] All =
        {
            EconomicActor.WithinOrganism, EconomicActor.OutsideOrganism, EconomicActor.Abroad,
            EconomicActor.WithinBusinessGroup, EconomicActor.NaturalPerson, EconomicActor.SelfEmployed,
            EconomicActor.PrivateCompany, EconomicActor.StateCompany, EconomicActor.MixedCompany,
            EconomicActor.AgriculturalProductionCooperative, EconomicActor.CreditAndServicesCooperative,
            EconomicActor.BasicCooperativeProductionUnit, EconomicActor.IndependentFarmer,
            EconomicActor.NonAgriculturalCooperative,
            EconomicActor.Other
        };

        /// <summary>
        /// The Resolución 494 subaccounts: a single 0050 subaccount covering the cooperative
        /// sector. The 2026 denomination splits the non-state actors, which is what
        /// <see cref="SubaccountCode(EconomicActor, ChartEdition)"/> produces for
        /// <c>ChartEdition.Proposal2026</c>; this table is the 494 for organisms pinned there.
        /// </summary>
        public static readonly string[][] Res494Subaccounts =
        {
            new string[] { "0010", "Dentro del Órgano u Organismo" },
            new string[] { "0020", "Fuera del Órgano u Organismo" },
            new string[] { "0030", "En el Extranjero" },
            new string[] { "0040", "Dentro del Grupo Empresarial" },
            new string[] { "0050", "Sector Cooperativo" },
            new string[] { "0060", "Personas Naturales" },
            new string[] { "0099", "Otros" }
        };

        /// <summary>The 2026 denomination.</summary>
        public static readonly string[][] Subaccounts2026 =
        {
            new string[] { "0010", "Dentro del Órgano u Organismo" },
            new string[] { "0020", "Fuera del Órgano, Organismo o Grupo Empresarial" },
            new string[] { "0030", "En el Extranjero" },
            new string[] { "0040", "Dentro del Grupo Empresarial" },
            new string[] { "0060", "Persona Natural" },
            new string[] { "0100", "Trabajador Por Cuenta Propia" },
            new string[] { "0110", "Sociedades Mercantiles Privadas" },
            new string[] { "0120", "Sociedades Mercantiles Estatales" },
            new string[] { "0130", "Sociedades Mercantiles Mixtas" },
            new string[] { "0140", "Cooperativas de Producción Agropecuaria (CPA)" },
            new string[] { "0150", "Cooperativas de Crédito y Servicios (CCS)" },
            new string[] { "0160", "Unidades Básicas de Producción Cooperativas (UBPC)" },
            new string[] { "0170", "Productores Agropecuarios Independientes" },
            new string[] { "0180", "Cooperativas No Agropecuarias (CNA)" },
            new string[] { "0999", "Otros" }
        };

        public static string Name(EconomicActor actor)
        {
            switch (actor)
            {
                case EconomicActor.WithinOrganism: return "Within the organism";
                case EconomicActor.OutsideOrganism: return "Outside the organism (other state entity)";
                case EconomicActor.Abroad: return "Abroad";
                case EconomicActor.WithinBusinessGroup: return "Within the business group";
                case EconomicActor.NaturalPerson: return "Natural person";
                case EconomicActor.SelfEmployed: return "Self-employed worker";
                case EconomicActor.PrivateCompany: return "Private company";
                case EconomicActor.StateCompany: return "State company";
                case EconomicActor.MixedCompany: return "Joint venture";
                case EconomicActor.AgriculturalProductionCooperative: return "Agricultural production cooperative (CPA)";
                case EconomicActor.CreditAndServicesCooperative: return "Credit and services cooperative (CCS)";
                case EconomicActor.BasicCooperativeProductionUnit: return "Basic cooperative production unit (UBPC)";
                case EconomicActor.IndependentFarmer: return "Independent farmer";
                case EconomicActor.NonAgriculturalCooperative: return "Non-agricultural cooperative (CNA)";
                case EconomicActor.Other: return "Other";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// An actor's subaccount: the same kind of business is a different subaccount in the 494
        /// (0050 for every kind of cooperative) and in the 2026 denomination (0140–0180, the type
        /// of cooperative), and an organism pinned to the 494 must not be handed a subaccount its
        /// chart does not carry.
        /// </summary>
        public static string SubaccountCode(EconomicActor actor, ChartEdition edition)
        {
            // The 2026 denomination has its own subaccount for every actor kind, so there is no
            // collapsing here.
            if (edition == ChartEdition.Proposal2026)
            {
                switch (actor)
                {
                    case EconomicActor.WithinOrganism: return "0010";
                    case EconomicActor.OutsideOrganism: return "0020";
                    case EconomicActor.Abroad: return "0030";
                    case EconomicActor.WithinBusinessGroup: return "0040";
                    case EconomicActor.NaturalPerson: return "0060";
                    case EconomicActor.SelfEmployed: return "0100";
                    case EconomicActor.PrivateCompany: return "0110";
                    case EconomicActor.StateCompany: return "0120";
                    case EconomicActor.MixedCompany: return "0130";
                    case EconomicActor.AgriculturalProductionCooperative: return "0140";
                    case EconomicActor.CreditAndServicesCooperative: return "0150";
                    case EconomicActor.BasicCooperativeProductionUnit: return "0160";
                    case EconomicActor.IndependentFarmer: return "0170";
                    case EconomicActor.NonAgriculturalCooperative: return "0180";
                    case EconomicActor.Other: return "0999";
                    default: return string.Empty;
                }
            }

            // The 494 carries fewer subaccounts, so several actor kinds share one code here.
            switch (actor)
            {
                case EconomicActor.WithinOrganism: return "0010";
                // Other state entities and companies of every ownership type share 0020 under the
                // 494.
                case EconomicActor.OutsideOrganism:
                case EconomicActor.PrivateCompany: // the 494 holds no company subaccount:
                case EconomicActor.StateCompany:   // companies go to 0020
                case EconomicActor.MixedCompany:
                    return "0020";
                case EconomicActor.Abroad: return "0030";
                case EconomicActor.WithinBusinessGroup: return "0040";
                // Every type of cooperative shares 0050 under the 494. Independent farmers do not:
                // they go to 0060 as natural persons.
                case EconomicActor.AgriculturalProductionCooperative:
                case EconomicActor.CreditAndServicesCooperative:
                case EconomicActor.BasicCooperativeProductionUnit:
                case EconomicActor.NonAgriculturalCooperative:
                    return "0050";
                case EconomicActor.NaturalPerson:
                case EconomicActor.SelfEmployed:
                case EconomicActor.IndependentFarmer: // 0100 and 0170 are 2026-only: down to the natural person
                    return "0060";
                case EconomicActor.Other: return "0099";
                // NotSet and any other value yield an empty code, which the caller has to handle.
                default: return string.Empty;
            }
        }

        /// <summary>The full chart-of-accounts subaccount code for an actor on a control account.</summary>
        public static string SubaccountOf(string controlCode, string suffix)
        {
            // No padding or validation is applied. Example: control code "135" with suffix "0020"
            // gives "135.0020".
            return controlCode + "." + suffix;
        }

        public static EconomicActor Parse(int value)
        {
            // An integer that is not a defined member comes back as NotSet, never as an undefined
            // enum value.
            return Enum.IsDefined(typeof(EconomicActor), value) ? (EconomicActor)value : EconomicActor.NotSet;
        }
    }
}
