/*
 * Holds, as static data, the row layout of a balance sheet. Each row carries a number, label, kind
 * and section, plus either inclusive account-code ranges (detail rows) or a list of other row
 * numbers to add up (subtotals and totals). The factory helpers Det, Sub and Tot fill the row
 * records, and R and the P_ overloads build the range and part arrays in compact form. The
 * finished rows sit in one shared read-only list, ordered by row number, which LinesFor hands out.
 * Some subtotals depend on rows further down the list: row 1 depends on row 23, which depends on
 * rows 24 to 49. So the values cannot be filled in a single top-down pass.
 */
using System.Collections.Generic;

namespace Warehouse.Business.Accounting {
    /// <summary>
    /// Plantilla del balance general (activo, pasivo y patrimonio).
    ///
    /// Cada fila de detalle abarca uno o más rangos de códigos de cuenta; las filas marcadas "Menos"
    /// restan. Los subtotales y totales se definen como la suma de otras filas de la propia plantilla.
    /// La fila 149 recoge el resultado del período y la 151 es TOTAL DEL PASIVO (fila 127) +
    /// TOTAL DE PATRIMONIO NETO (fila 150).
    /// </summary>
    public static class BalanceSheetTemplate {

        /// <summary>
        /// Must equal the Fila of the "TOTAL DEL ACTIVO" row in Lines. Nothing ties the two
        /// together, so renumbering rows means updating this constant by hand.
        /// </summary>
        public const int FilaTotalActivo          = 87;
        /// <summary>
        /// Must likewise match row 151 in Lines; together with row 87, these are the two figures
        /// that are equal on a balanced sheet.
        /// </summary>
        public const int FilaTotalPasivoPatrimonio = 151;

        /// <summary>
        /// One-letter aliases keep each row definition short. Because P is taken by a constant
        /// here, the part-list helpers are named P_, since a method named P would clash with it.
        /// </summary>
        private const BsSection A = BsSection.Asset;
        private const BsSection P = BsSection.Liability;
        private const BsSection E = BsSection.Equity;

        /// <summary>
        /// Returns its arguments as an array of inclusive (first, last) account-code pairs. A
        /// single account is written as the pair (n, n), and R() yields an empty array, which row
        /// 47 uses to keep a row that covers no accounts.
        /// </summary>
        private static (int, int)[] R(params (int, int)[] r) => r;

        /// <summary>
        /// Builds a new row that copies every field of the given line except the account ranges,
        /// which it replaces; this method does not change the line passed in.
        /// </summary>
        private static BsLineDef WithRanges(BsLineDef line, (int, int)[] ranges) =>
            new BsLineDef(line.Fila, line.Label, line.Kind, line.Section, ranges, line.Parts, line.Menos, line.Review);

        // Helpers para los totalizadores: las partes de un subtotal o total se expresan como un rango
        // de filas, una lista de filas o un rango más filas sueltas.
        private static int[] P_(int from, int to) {
            // Expands an inclusive row range into a list: P_(52, 55) gives [52, 53, 54, 55]. When
            // from is greater than to, the loop never runs and the result is empty. A call with
            // exactly two ints binds to this overload rather than the params one, because C#
            // prefers a normal-form match over an expanded params form. So P_(88, 110) means rows
            // 88 to 110, not the two rows 88 and 110.
            var list = new List<int>();
            for (var f = from; f <= to; f++) list.Add(f);
            return list.ToArray();
        }

        /// <summary>
        /// Takes the row numbers as given, and C# picks it for calls with one int or with three or
        /// more ints, as in P_(1, 51, 56, 69, 74) for row 87. A list of exactly two rows has to be
        /// written as an explicit array, which is why row 151 uses new[] { 127, 150 }. Writing
        /// P_(127, 150) would add every row from 127 to 150 and count the equity detail rows twice.
        /// </summary>
        private static int[] P_(params int[] f) => f;

        /// <summary>
        /// Appends loose rows to a range: P_(P_(2, 23), 50) gives rows 2 to 23 followed by 50.
        /// </summary>
        private static int[] P_(int[] range, params int[] extra) {
            // The list copies the incoming array, so the array built by the inner P_ call is left
            // as it was.
            var list = new List<int>(range);
            // Extra rows keep their order after the range, and duplicates are not removed, so
            // P_(P_(2, 5), 5) would list row 5 twice.
            list.AddRange(extra);
            return list.ToArray();
        }

        /// <summary>
        /// Detail rows are the only ones built here that set menos or review; Sub and Tot always
        /// pass false for both and null for the part list.
        /// </summary>
        private static BsLineDef Det(int fila, string label, BsSection s, (int, int)[] ranges, bool menos = false, bool review = false) =>
            new BsLineDef(fila, label, BsKind.Detail, s, ranges, null, menos, review);
        /// <summary>
        /// Subtotal rows get null account ranges, so a subtotal draws nothing from accounts
        /// directly and gets its value only from the rows in parts. Row 23 adds only detail rows
        /// (24 to 49), while row 1 mixes detail rows with subtotal 23.
        /// </summary>
        private static BsLineDef Sub(int fila, string label, BsSection s, int[] parts) =>
            new BsLineDef(fila, label, BsKind.Subtotal, s, null, parts, false, false);
        /// <summary>
        /// Same shape as Sub but with kind Total. Totals may add subtotals, as row 87 adds 1, 51,
        /// 56, 69 and 74. For equity they may add detail rows directly: row 150 adds 128 to 149,
        /// including the negative rows and the result row 149, with no subtotal in between.
        /// </summary>
        private static BsLineDef Tot(int fila, string label, BsSection s, int[] parts) =>
            new BsLineDef(fila, label, BsKind.Total, s, null, parts, false, false);

        /// <summary>
        /// Returns the same shared Lines list whatever sector is passed; the argument does not
        /// change the result.
        /// </summary>
        public static IReadOnlyList<BsLineDef> LinesFor(AccountingPolicy.SectorReading sector) => Lines;

        /// <summary>
        /// Built once, by the static initializer, before the class's static members are first used.
        /// Row numbers run from 1 to 151 in order without gaps, so a row's position in the list is
        /// its number minus one. Row 1 takes rows 2 to 23 and then 50, skipping 24 to 49 because
        /// subtotal 23 already sums them; listing them too would count inventories twice. Row 151
        /// is filed under section E even though it also adds the liability total from row 127.
        /// </summary>
        public static readonly IReadOnlyList<BsLineDef> Lines = new List<BsLineDef> {

            // ── ACTIVO ─────────────────────────────────────────────────────────────────
            Sub(1, "Activos Circulantes", A, P_(P_(2, 23), 50)),
            Det(2, "Efectivo en Caja (101-108)", A, R((101, 108))),
            Det(3, "Efectivo en Banco y en Otras Instituciones (109-118) y Activos Virtuales (119)", A, R((109, 119))),
            Det(4, "Inversiones a Corto Plazo o Temporales (120-129)", A, R((120, 129))),
            Det(5, "Efectos por Cobrar a Corto Plazo (130-133)", A, R((130, 133))),
            Det(6, "Menos: Efectos por Cobrar Descontados (365)", A, R((365, 365)), menos: true),
            Det(7, "Cuenta en Participación (134)", A, R((134, 134))),
            Det(8, "Cuentas por Cobrar a Corto Plazo (135-139 y 154)", A, R((135, 139), (154, 154))),
            Det(9, "Menos: Provisión para Cuentas Incobrables (369)", A, R((369, 369)), menos: true),
            Det(10, "Pagos por Cuenta de Terceros (140)", A, R((140, 140))),
            Det(11, "Participación de Reaseguradores por Siniestros Pendientes (141)", A, R((141, 141))),
            Det(12, "Préstamos y Otras Operaciones Crediticias a Cobrar a Corto Plazo (142)", A, R((142, 142))),
            Det(13, "Suscriptores de Bonos (143)", A, R((143, 143))),
            Det(14, "Pagos Anticipados a Suministradores (146-149)", A, R((146, 149))),
            Det(15, "Pagos Anticipados del Proceso Inversionista (150-152)", A, R((150, 152))),
            Det(16, "Materiales Anticipados del Proceso Inversionista (153)", A, R((153, 153))),
            Det(17, "Anticipos a Justificar (161-163)", A, R((161, 163))),
            Det(18, "Adeudos del Presupuesto del Estado (164-166) e IVA Soportado (155)", A, R((155, 155), (164, 166))),
            Det(19, "Adeudos del Órgano u Organismo (167-170)", A, R((167, 170))),
            Det(20, "Ingresos Acumulados por Cobrar (173-180)", A, R((173, 180))),
            Det(21, "Dividendos y Participaciones por Cobrar (181)", A, R((181, 181))),
            Det(22, "Ingresos Acumulados por Cobrar – Reaseguros Aceptados (182)", A, R((182, 182))),
            Sub(23, "Total de Inventarios", A, P_(24, 49)),
            Det(24, "Materias Primas y Materiales (183)", A, R((183, 183))),
            Det(25, "Combustibles y Lubricantes (184)", A, R((184, 184))),
            Det(26, "Partes y Piezas de Repuesto (185)", A, R((185, 185))),
            Det(27, "Envases y Embalajes (186)", A, R((186, 186))),
            Det(28, "Útiles, Herramientas y Otros (187)", A, R((187, 187))),
            Det(29, "Menos: Desgaste de Útiles y Herramientas (373)", A, R((373, 373)), menos: true),
            Det(30, "Producción Terminada (188)", A, R((188, 188))),
            Det(31, "Mercancía para la Venta (189)", A, R((189, 189))),
            Det(32, "Menos: Desgaste de Envases y Embalajes (372)", A, R((372, 372)), menos: true),
            Det(33, "Medicamentos (190)", A, R((190, 190))),
            Det(34, "Base Material de Estudio (191)", A, R((191, 191))),
            Det(35, "Menos: Desgaste de Base Material de Estudio (366)", A, R((366, 366)), menos: true),
            Det(36, "Vestuario y Lencería (192)", A, R((192, 192))),
            Det(37, "Menos: Desgaste Vestuario y Lencería (367)", A, R((367, 367)), menos: true),
            Det(38, "Alimentos (193)", A, R((193, 193))),
            Det(39, "Inventarios de Mercancías de Importación (194)", A, R((194, 194))),
            Det(40, "Inventarios de Mercancías de Exportación (195)", A, R((195, 195))),
            Det(41, "Producción para Insumo (196) y Productos Agrícolas (197)", A, R((196, 197))),
            Det(42, "Otros Inventarios (205-206) y Recursos de Datos (202)", A, R((202, 202), (205, 206))),
            Det(43, "Inventarios Ociosos (208)", A, R((208, 208))),
            Det(44, "Inventarios de Lento Movimiento (209)", A, R((209, 209))),
            Det(45, "Producción en Proceso (700-724)", A, R((700, 724))),
            Det(46, "Producción Propia para Insumo (725)", A, R((725, 725))),
            Det(47, "Reparaciones Capitales con Medios Propios (726, sin uso desde el nomenclador de 2026)", A, R()),
            Det(48, "Inversiones con Medios Propios Activos Fijos Intangibles (727)", A, R((727, 727))),
            Det(49, "Inversiones con Medios Propios AFT (728) y Gastos de Desarrollo de Datos (729)", A, R((728, 729))),
            Det(50, "Créditos Documentarios (211)", A, R((211, 211))),
            Sub(51, "Activos a Largo Plazo", A, P_(52, 55)),
            Det(52, "Efectos por Cobrar a Largo Plazo (215-217)", A, R((215, 217))),
            Det(53, "Cuentas por Cobrar a Largo Plazo (218-220)", A, R((218, 220))),
            Det(54, "Préstamos Concedidos a Cobrar a Largo Plazo (221-224)", A, R((221, 224))),
            Det(55, "Inversiones a Largo Plazo o Permanentes (225-234) y Adeudos del Presupuesto a Largo Plazo (235)", A, R((225, 235))),
            Sub(56, "Activos Fijos", A, P_(57, 68)),
            Det(57, "Activos Fijos Tangibles (240-251) y Activos Biológicos (293)", A, R((240, 251), (293, 293))),
            Det(58, "Menos: Depreciación de Activos Fijos Tangibles (375-388)", A, R((375, 388)), menos: true),
            Det(59, "Fondos Bibliotecarios (252)", A, R((252, 252))),
            Det(60, "Medios y Equipos para Alquilar (253)", A, R((253, 253))),
            Det(61, "Menos: Desgaste de Medios y Equipos para Alquilar (389)", A, R((389, 389)), menos: true),
            Det(62, "Monumentos y Obras de Arte (254)", A, R((254, 254))),
            Det(63, "Activos Fijos Intangibles (255-263)", A, R((255, 263))),
            Det(64, "Activos Fijos Intangibles en Proceso (264)", A, R((264, 264))),
            Det(65, "Menos: Amortización de Activos Fijos Intangibles (390-399)", A, R((390, 399)), menos: true),
            Det(66, "Inversiones en Proceso (265-277) y Plan de Exploración de Recursos Minerales (278)", A, R((265, 278))),
            Det(67, "Plan de Preparación de Inversiones (279)", A, R((279, 279))),
            Det(68, "Equipos por Instalar y Materiales del Proceso Inversionista (280-289)", A, R((280, 289))),
            Sub(69, "Activos Diferidos", A, P_(70, 73)),
            Det(70, "Gastos de Producción y Servicios Diferidos (300-305)", A, R((300, 305))),
            Det(71, "Gastos Financieros Diferidos (306-307)", A, R((306, 307))),
            Det(72, "Gastos del Proceso Inversionista Diferidos (310-311)", A, R((310, 311))),
            Det(73, "Gastos por Faltantes y Pérdidas Diferidos (312)", A, R((312, 312))),
            Sub(74, "Otros Activos", A, P_(75, 86)),
            Det(75, "Pérdidas en Investigación (330-331)", A, R((330, 331))),
            Det(76, "Faltantes de Bienes en Investigación (332-333)", A, R((332, 333))),
            Det(77, "Cuentas por Cobrar Diversas – Operaciones Corrientes (334-341)", A, R((334, 341))),
            Det(78, "Cuentas por Cobrar – Compra de Monedas (342)", A, R((342, 342))),
            Det(79, "Cuentas por Cobrar del Proceso Inversionista (343-345)", A, R((343, 345))),
            Det(80, "Efectos por Cobrar en Litigio (346)", A, R((346, 346))),
            Det(81, "Cuentas por Cobrar en Litigio (347)", A, R((347, 347))),
            Det(82, "Efectos por Cobrar Protestados (348)", A, R((348, 348))),
            Det(83, "Cuentas por Cobrar en Proceso Judicial (349) y con Sentencia Firme (350)", A, R((349, 350))),
            Det(84, "Depósitos y Fianzas (354-355)", A, R((354, 355))),
            Det(85, "Fondo de Amortización de Bonos – Efectivo y Valores (364)", A, R((364, 364))),
            Det(86, "Menos: Otras Provisiones Reguladoras de Activos (374)", A, R((374, 374)), menos: true),
            Tot(87, "TOTAL DEL ACTIVO", A, P_(1, 51, 56, 69, 74)),

            // ── PASIVO ─────────────────────────────────────────────────────────────────
            Sub(88, "Pasivos Circulantes", P, P_(89, 109)),
            Det(89, "Sobregiro Bancario (400)", P, R((400, 400))),
            Det(90, "Efectos por Pagar a Corto Plazo (401-404)", P, R((401, 404))),
            Det(91, "Cuentas por Pagar a Corto Plazo (405-415)", P, R((405, 415))),
            Det(92, "Cobros por Cuenta de Terceros (416)", P, R((416, 416))),
            Det(93, "Dividendos y Participaciones por Pagar (417)", P, R((417, 417))),
            Det(94, "Cuentas en Participación (418-420)", P, R((418, 420))),
            Det(95, "Cuentas por Pagar – Compra de Activos Fijos Tangibles (421-423) e Intangibles (424)", P, R((421, 424))),
            Det(96, "Cuentas por Pagar del Proceso Inversionista (425-429)", P, R((425, 429))),
            Det(97, "Cobros Anticipados (430-433)", P, R((430, 433))),
            Det(98, "Materiales Recibidos de Forma Anticipada (434)", P, R((434, 434))),
            Det(99, "Depósitos Recibidos (435-438)", P, R((435, 438))),
            Det(100, "Obligaciones con el Presupuesto del Estado (440-449) e IVA Repercutido (439)", P, R((439, 449))),
            Det(101, "Obligaciones con el Órgano u Organismo (450-453)", P, R((450, 453))),
            Det(102, "Nóminas por Pagar (455-459)", P, R((455, 459))),
            Det(103, "Retenciones por Pagar (460-469)", P, R((460, 469))),
            Det(104, "Préstamos Recibidos y Otras Operaciones Crediticias por Pagar (470-479)", P, R((470, 479))),
            Det(105, "Gastos Acumulados por Pagar (480-489)", P, R((480, 489))),
            Det(106, "Provisión para Vacaciones (492)", P, R((492, 492))),
            Det(107, "Otras Provisiones Operacionales (494-499)", P, R((494, 499))),
            Det(108, "Provisión para Pagos de los Subsidios de Seguridad Social a Corto Plazo (500)", P, R((500, 500))),
            Det(109, "Fondo de Financiamiento Común y Otros Fondos (501-502)", P, R((501, 502))),
            Sub(110, "Pasivos a Largo Plazo", P, P_(111, 117)),
            Det(111, "Efectos por Pagar a Largo Plazo (510-514)", P, R((510, 514))),
            Det(112, "Cuentas por Pagar a Largo Plazo (515-518)", P, R((515, 518))),
            Det(113, "Préstamos Recibidos por Pagar a Largo Plazo (520-524)", P, R((520, 524))),
            Det(114, "Obligaciones a Largo Plazo (525-532)", P, R((525, 532))),
            Det(115, "Otras Provisiones a Largo Plazo (533-539)", P, R((533, 539))),
            Det(116, "Bonos por Pagar (540) − (144) − (363)", P, R((540, 540), (144, 144), (363, 363))),
            Det(117, "Bonos Suscritos (541)", P, R((541, 541))),
            Sub(118, "Pasivos Diferidos", P, P_(119, 120)),
            Det(119, "Ingresos Diferidos (545-548)", P, R((545, 548))),
            Det(120, "Ingresos Diferidos por Donaciones Recibidas (549)", P, R((549, 549))),
            Sub(121, "Otros Pasivos", P, P_(122, 126)),
            Det(122, "Sobrantes en Investigación (555-564)", P, R((555, 564))),
            Det(123, "Cuentas por Pagar Diversas (565-568 y 576-580)", P, R((565, 568), (576, 580))),
            Det(124, "Cuentas por Pagar – Compra de Monedas (569)", P, R((569, 569))),
            Det(125, "Ingresos de Períodos Futuros (570-574)", P, R((570, 574))),
            Det(126, "Obligación con el Presupuesto del Estado por Garantía Activada (575)", P, R((575, 575))),
            Tot(127, "TOTAL DEL PASIVO", P, P_(88, 110, 118, 121)),

            // ── PATRIMONIO ─────────────────────────────────────────────────────────────
            Det(128, "Inversión Estatal (600-601)", E, R((600, 601))),
            Det(129, "Patrimonio y Fondo Común (602-603)", E, R((602, 603))),
            Det(130, "Capital Social (604-608)", E, R((604, 608))),
            Det(131, "Recursos Recibidos (617)", E, R((617, 617))),
            Det(132, "Donaciones Recibidas – Nacionales (620)", E, R((620, 620))),
            Det(133, "Donaciones Recibidas – Exterior (621)", E, R((621, 621))),
            Det(134, "Utilidades Retenidas (630-634)", E, R((630, 634))),
            Det(135, "Subvención por Pérdida (635-639)", E, R((635, 639))),
            Det(136, "Reserva para Pérdidas y Contingencias (645)", E, R((645, 645))),
            Det(137, "Otras Reservas Patrimoniales (646-660)", E, R((646, 660))),
            Det(138, "Fondo de Contravalor para Proyectos de Inversión (688)", E, R((688, 688))),
            Det(139, "Menos: Recursos Entregados (618)", E, R((618, 618)), menos: true),
            Det(140, "Menos: Donaciones Entregadas – Nacionales (626)", E, R((626, 626)), menos: true),
            Det(141, "Menos: Donaciones Entregadas – Exterior (627)", E, R((627, 627)), menos: true),
            Det(142, "Menos: Pago a Cuenta de las Utilidades (690) y Anticipo a Trabajadores (692)", E, R((690, 690), (692, 692)), menos: true),
            Det(143, "Menos: Pago a Cuenta de los Dividendos (691)", E, R((691, 691)), menos: true),
            Det(144, "Menos: Pérdida (640)", E, R((640, 640)), menos: true),
            Det(145, "Más o Menos: Revalorización de Activos Fijos Tangibles (612-613) e Intangibles (614-615)", E, R((612, 615))),
            Det(146, "Otras Operaciones de Capital (616)", E, R((616, 616))),
            Det(147, "Revaluación de Inventarios (697)", E, R((697, 697))),
            Det(148, "Ganancia o Pérdida no Realizada (698)", E, R((698, 698))),
            // Fila del resultado del período: no abarca rangos de cuentas ni otras filas.
            new BsLineDef(149, "Resultado del Período", BsKind.Result, E, null, null, false, false),
            Tot(150, "TOTAL DE PATRIMONIO NETO", E, P_(128, 149)),

            // La fila 151 suma TOTAL DEL PASIVO (fila 127) + TOTAL DE PATRIMONIO NETO (fila 150)
            Tot(151, "TOTAL DEL PASIVO Y PATRIMONIO NETO O CAPITAL CONTABLE", E, new[] { 127, 150 })
        };
    }
}
