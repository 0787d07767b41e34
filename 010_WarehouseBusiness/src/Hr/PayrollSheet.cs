using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Hr
{
    /// <summary>
    /// Construye la hoja de nómina "por banda": una fila por trabajador y columnas
    /// fijas sumables por cada concepto de los que aparecen en al menos un recibo
    /// del periodo.
    /// </summary>
    /// <remarks>
    /// Este servicio solo da formato y cruza datos:
    /// trabajador, puesto, departamento, jornada pactada, tiempo no trabajado e
    /// incidencias.
    /// </remarks>
    public static class PayrollSheet
    {
        /// <summary>
        /// Construye la hoja del periodo. Todos los datos llegan en
        /// <paramref name="input"/> para que el cálculo sea reproducible y
        /// comprobable sobre memoria.
        /// </summary>
        public static PayrollSheetModel Build(PayrollSheetInput input)
        {
            // A null input or a missing run yields an empty model with no columns, rows or totals
            // rather than throwing.
            if (input == null || input.Run == null)
            {
                return new PayrollSheetModel();
            }

            // Both bounds are compared by date only and are inclusive, so attendance on the last
            // day of the period counts.
            DateTime from = input.Run.PeriodFrom.Date;
            DateTime to = input.Run.PeriodTo.Date;

            Dictionary<long, Employee> employeeById = ById(input.Employees, e => e.Id);
            Dictionary<long, Contract> contractById = ById(input.Contracts, c => c.Id);
            Dictionary<long, SalaryComponent> componentById = ById(input.Components, c => c.Id);
            Dictionary<long, LeaveType> leaveTypeById = ById(input.LeaveTypes, t => t.Id);
            List<Leave> approved = input.Leaves.Where(leave => leave.Status == LeaveStatus.Approved).ToList();

            List<SheetRow> rows = new List<SheetRow>();

            // Payslips whose employee is not in the catalog are skipped entirely; a missing
            // contract is tolerated and leaves the regime at zero.
            foreach (Payslip payslip in input.Payslips)
            {
                if (!employeeById.TryGetValue(payslip.EmployeeId, out Employee employee))
                {
                    continue;
                }
                contractById.TryGetValue(payslip.ContractId, out Contract contract);

                rows.Add(BuildRow(input, payslip, employee, contract, approved, leaveTypeById, componentById, from, to));
            }

            // Sorting by last name, then first name, then Id gives a stable order even for
            // namesakes, and the row counter follows this order.
            rows = rows.OrderBy(row => row.Employee.LastName)
                       .ThenBy(row => row.Employee.FirstName)
                       .ThenBy(row => row.Employee.Id)
                       .ToList();

            return Render(input, rows, componentById);
        }

        /// <summary>
        /// Cruza un recibo con el trabajador, jornada pactada, asistencia e
        /// incidencias del periodo.
        /// </summary>
        private static SheetRow BuildRow(PayrollSheetInput input, Payslip payslip, Employee employee,
            Contract contract, List<Leave> approved, Dictionary<long, LeaveType> leaveTypeById,
            Dictionary<long, SalaryComponent> componentById, DateTime from, DateTime to)
        {
            SheetRow row = new SheetRow
            {
                Employee = employee,
                Contract = contract,
                Payslip = payslip,
                Regime = contract?.WorkingHours ?? 0
            };

            // Horas efectivamente trabajadas en el periodo.
            row.WorkedHours = input.Attendance
                .Where(a => a.EmployeeId == employee.Id && a.Date.Date >= from && a.Date.Date <= to)
                .Sum(a => a.Hours);

            // Tiempo no trabajado: la jornada pactada que no se ha trabajado.
            row.DeductedHours = Number.Round(Math.Max(0, row.Regime - row.WorkedHours), 2);

            // Conceptos del recibo: importe por concepto.
            foreach (PayslipLine line in input.Lines.Where(l => l.PayslipId == payslip.Id))
            {
                // Lines with no component are pooled under key 0, which the sheet shows as the
                // base salary column.
                Add(row.Amounts, line.ComponentId ?? 0, line.Amount);
            }

            // Precio por hora del contrato: prevalece sobre el del concepto maestro.
            if (contract != null)
            {
                // Only active contract components count; a later entry for the same component
                // overwrites the rate set by an earlier one.
                foreach (ContractComponent contractComponent in input.ContractComponents
                                                                        .Where(c => c.ContractId == contract.Id && c.IsActive))
                {
                    if (componentById.TryGetValue(contractComponent.ComponentId, out SalaryComponent component))
                    {
                        // A zero amount on the contract falls back to the master rate, so a
                        // contract cannot force a rate of zero.
                        row.Rates[component.Id] = Number.IsZero(contractComponent.Amount) ? component.Rate : contractComponent.Amount;
                    }
                }
            }

            // Incidencias del tiempo no trabajado.
            AttributeDeductedTime(input, row, employee, approved, leaveTypeById, from, to);

            return row;
        }

        /// <summary>
        /// Asigna las horas no trabajadas a la incidencia que las ha generado, según
        /// su proporción de días dentro del periodo.
        /// </summary>
        private static void AttributeDeductedTime(PayrollSheetInput input, SheetRow row, Employee employee,
            List<Leave> approved, Dictionary<long, LeaveType> leaveTypeById, DateTime from, DateTime to)
        {
            // With nothing deducted there is nothing to distribute, and the row gets no incidences
            // at all.
            if (Number.IsZero(row.DeductedHours))
            {
                return;
            }

            List<KeyValuePair<string, double>> sources = new List<KeyValuePair<string, double>>();

            // A hire on the first day of the period is not an incidence; the weight is the number
            // of days before hiring, e.g. hired on day 11 of a period starting on day 1 gives 10.
            if (employee.HireDate.HasValue && employee.HireDate.Value.Date > from && employee.HireDate.Value.Date <= to)
            {
                sources.Add(new KeyValuePair<string, double>(Translator.GetString("Hire"), (employee.HireDate.Value.Date - from).TotalDays));
            }

            // A termination on the last day is not an incidence; the weight is the days left after
            // it, e.g. ending on day 25 of a period ending on day 30 gives 5.
            if (employee.EndDate.HasValue && employee.EndDate.Value.Date >= from && employee.EndDate.Value.Date < to)
            {
                sources.Add(new KeyValuePair<string, double>(Translator.GetString("Termination"), (to - employee.EndDate.Value.Date).TotalDays));
            }

            // Una fila por tipo de ausencia y no por cada solicitud, que podrían repetirse.
            foreach (IGrouping<long, Leave> group in approved.Where(l => l.EmployeeId == employee.Id).GroupBy(l => l.LeaveTypeId))
            {
                double days = group.Sum(l => l.DaysWithin(from, to));
                if (days <= 0)
                {
                    continue;
                }

                string title = leaveTypeById.TryGetValue(group.Key, out LeaveType type) && type != null
                    ? type.Name
                    : Translator.GetString("Leave");
                sources.Add(new KeyValuePair<string, double>(title, days));
            }

            // Each absent day counts as 1 and is skipped when any approved leave of the employee
            // covers it, so it is not weighted twice.
            double unjustified = input.Attendance.Count(a => a.EmployeeId == employee.Id
                && a.Date.Date >= from && a.Date.Date <= to
                && a.Status == AttendanceStatus.Absent
                && !approved.Any(l => l.EmployeeId == employee.Id && l.DateFrom.Date <= a.Date.Date && l.DateTo.Date >= a.Date.Date));
            if (unjustified > 0)
            {
                sources.Add(new KeyValuePair<string, double>(Translator.GetString("Unjustified absence"), unjustified));
            }

            double total = sources.Sum(b => b.Value);
            // When no source explains the gap, all deducted hours go to a single generic
            // incidence.
            if (total <= 0)
            {
                Add(row.Incidences, Translator.GetString("Other time not worked"), row.DeductedHours);
                return;
            }

            double assigned = 0;
            for (int i = 0; i < sources.Count; i++)
            {
                // Hours are shared in proportion to the weights, e.g. 20 h with weights 3 and 1
                // gives 15 h and 5 h.
                double hours = Number.Round(row.DeductedHours * sources[i].Value / total, 2);
                Add(row.Incidences, sources[i].Key, hours);
                assigned += hours;
            }

            // El redondeo a centésimas no puede dejarse ni de más ni de menos: la
            // incidencia mayor recoge la diferencia, para que la suma sea la misma
            // que en el recibo.
            double remainder = Number.Round(row.DeductedHours - assigned, 2);
            if (!Number.IsZero(remainder))
            {
                // Ties keep the first source added, since the ordering is stable.
                string main = sources.OrderByDescending(b => b.Value).First().Key;
                Add(row.Incidences, main, remainder);
            }
        }

        /// <summary>
        /// Construye el modelo a partir de las filas: columnas fijas + conceptos +
        /// totales.
        /// </summary>
        /// <remarks>
        /// Un concepto por hora lleva delante de su importe dos columnas bajo el
        /// mismo nombre: «— scale», el precio por hora multiplicado por la jornada
        /// pactada, y «— rate», el precio por hora.
        ///
        /// El precio mostrado es el del contrato, que prevalece sobre el del
        /// concepto (lo guarda <see cref="SheetRow.Rates"/>).
        /// </remarks>
        private static PayrollSheetModel Render(PayrollSheetInput input, List<SheetRow> rows,
            Dictionary<long, SalaryComponent> componentById)
        {
            PayrollSheetModel model = new PayrollSheetModel();

            // Optional columns appear only when at least one row has a value, and the cells below
            // use the same flags so every row stays aligned with the headers.
            bool metaDepartment = rows.Any(r => r.Employee.DepartmentId.HasValue);
            bool hasRegime = rows.Any(r => !Number.IsZero(r.Regime));
            bool hasWorked = rows.Any(r => !Number.IsZero(r.WorkedHours));
            bool hasDeducted = rows.Any(r => !Number.IsZero(r.DeductedHours));

            // Incidencias: en el orden en que aparecen en las filas.
            List<string> incidences = new List<string>();
            foreach (SheetRow r in rows)
            {
                foreach (KeyValuePair<string, double> incidence in r.Incidences)
                {
                    // An incidence that rounded to zero in every row gets no column.
                    if (!Number.IsZero(incidence.Value) && !incidences.Contains(incidence.Key))
                    {
                        incidences.Add(incidence.Key);
                    }
                }
            }

            // Columnas de conceptos: solo los que aparecen en al menos un recibo.
            List<SalaryComponent> used = rows.SelectMany(r => r.Amounts.Keys)
                .Where(id => id != 0)
                .Distinct()
                .Select(id => componentById.TryGetValue(id, out SalaryComponent component) ? component : null)
                .Where(component => component != null)
                .OrderBy(c => (int)c.Kind)
                .ThenBy(c => c.Id)
                .ToList();

            // Columnas fijas anteriores a las de conceptos.
            model.Columns.Add(new PayrollSheetColumn { Title = Translator.GetString("No."), Numeric = true });
            model.Columns.Add(new PayrollSheetColumn { Title = Translator.GetString("Code") });
            model.Columns.Add(new PayrollSheetColumn { Title = Translator.GetString("Employee") });
            model.Columns.Add(new PayrollSheetColumn { Title = Translator.GetString("Identity card") });
            model.Columns.Add(new PayrollSheetColumn { Title = Translator.GetString("Position") });
            if (metaDepartment)
            {
                model.Columns.Add(new PayrollSheetColumn { Title = Translator.GetString("Department") });
            }
            if (hasRegime)
            {
                model.Columns.Add(new PayrollSheetColumn { Title = Translator.GetString("Regime (h)"), Numeric = true });
            }

            // Incidencias: una columna de horas por cada una que aparezca.
            foreach (string title in incidences)
            {
                model.Columns.Add(new PayrollSheetColumn { Title = title + " (h)", Numeric = true, Summable = true });
            }
            if (hasDeducted)
            {
                model.Columns.Add(new PayrollSheetColumn { Title = Translator.GetString("Time deducted (h)"), Numeric = true, Summable = true });
            }
            if (hasWorked)
            {
                model.Columns.Add(new PayrollSheetColumn { Title = Translator.GetString("Hours worked"), Numeric = true, Summable = true });
            }

            // Key 0 is the base salary, which is why it is excluded from the component columns.
            bool hasBase = rows.Any(r => r.Amounts.ContainsKey(0) && !Number.IsZero(r.Amounts[0]));
            if (hasBase)
            {
                model.Columns.Add(new PayrollSheetColumn { Title = Translator.GetString("Base salary"), Numeric = true, Summable = true });
            }

            foreach (SalaryComponent component in used)
            {
                if (IsPerHour(component))
                {
                    model.Columns.Add(new PayrollSheetColumn
                    {
                        Title = string.Format(Translator.GetString("{0} — scale"), component.Name),
                        Numeric = true,
                        Summable = true
                    });
                    model.Columns.Add(new PayrollSheetColumn
                    {
                        Title = string.Format(Translator.GetString("{0} — rate"), component.Name),
                        Numeric = true
                    });
                }

                model.Columns.Add(new PayrollSheetColumn
                {
                    Title = component.Name,
                    Numeric = true,
                    Summable = true
                });
            }

            model.Columns.Add(new PayrollSheetColumn { Title = Translator.GetString("Gross"), Numeric = true, Summable = true });

            bool hasDeductions = rows.Any(r => !Number.IsZero(r.Payslip.Deductions));
            if (hasDeductions)
            {
                model.Columns.Add(new PayrollSheetColumn { Title = Translator.GetString("Deductions"), Numeric = true, Summable = true });
            }

            model.Columns.Add(new PayrollSheetColumn { Title = Translator.GetString("Net"), Numeric = true, Summable = true });

            bool hasEmployerCost = rows.Any(r => !Number.IsZero(r.Payslip.EmployerCost));
            if (hasEmployerCost)
            {
                model.Columns.Add(new PayrollSheetColumn { Title = Translator.GetString("Employer cost"), Numeric = true, Summable = true });
            }

            model.Columns.Add(new PayrollSheetColumn { Title = Translator.GetString("Payment method") });

            // The payment method is the same for the whole run, not per employee.
            string paymentMethodText = input.Run.PaidByCard ? Translator.GetString("Card") : Translator.GetString("Cash");

            // Filas de datos.
            int counter = 0;

            foreach (SheetRow sheetRow in rows)
            {
                List<object> cells = new List<object>
                {
                    ++counter,
                    sheetRow.Employee.Code ?? string.Empty,
                    sheetRow.Employee.FullName,
                    sheetRow.Employee.IdentityCard ?? string.Empty,
                    sheetRow.Employee.PositionId.HasValue && input.Positions.ContainsKey(sheetRow.Employee.PositionId.Value)
                        ? input.Positions[sheetRow.Employee.PositionId.Value]
                        : string.Empty
                };

                if (metaDepartment)
                {
                    cells.Add(sheetRow.Employee.DepartmentId.HasValue && input.Departments.ContainsKey(sheetRow.Employee.DepartmentId.Value)
                        ? input.Departments[sheetRow.Employee.DepartmentId.Value]
                        : string.Empty);
                }
                if (hasRegime)
                {
                    // Each cell must be added in exactly the same order and under the same
                    // conditions as its column, or values land under the wrong header and totals.
                    cells.Add(Number.Round(sheetRow.Regime, 2));
                }

                foreach (string title in incidences)
                {
                    cells.Add(Get(sheetRow.Incidences, title));
                }
                if (hasDeducted)
                {
                    cells.Add(sheetRow.DeductedHours);
                }
                if (hasWorked)
                {
                    cells.Add(Number.Round(sheetRow.WorkedHours, 2));
                }

                if (hasBase)
                {
                    cells.Add(Currency.Round(Get(sheetRow.Amounts, 0), PriceType.Sale));
                }

                foreach (SalaryComponent component in used)
                {
                    double rate = Get(sheetRow.Rates, component.Id);

                    if (IsPerHour(component))
                    {
                        // The scale is the hourly rate times the agreed hours, e.g. 12.5 × 160 =
                        // 2000; with no contract rate both cells are 0.
                        cells.Add(Currency.Round(rate * sheetRow.Regime, PriceType.Sale));
                        cells.Add(Number.Round(rate, 4));
                    }

                    cells.Add(Currency.Round(Get(sheetRow.Amounts, component.Id), PriceType.Sale));
                }

                cells.Add(Currency.Round(sheetRow.Payslip.Gross, PriceType.Sale));
                if (hasDeductions)
                {
                    cells.Add(Currency.Round(sheetRow.Payslip.Deductions, PriceType.Sale));
                }
                cells.Add(Currency.Round(sheetRow.Payslip.Net, PriceType.Sale));
                if (hasEmployerCost)
                {
                    cells.Add(Currency.Round(sheetRow.Payslip.EmployerCost, PriceType.Sale));
                }
                cells.Add(paymentMethodText);

                model.Rows.Add(cells);
            }

            // Fila de totales: en la primera columna fija el rótulo y en las
            // sumables la suma de la columna.
            model.Totals = Totals(model);

            return model;
        }

        /// <summary>
        /// Fila de totales: la suma de cada columna sumable y el rótulo en la
        /// primera.
        /// </summary>
        private static List<object> Totals(PayrollSheetModel model)
        {
            List<object> totals = new List<object>();

            // Only boxed doubles are summed, so non-numeric cells in a summable column are ignored
            // rather than failing.
            for (int c = 0; c < model.Columns.Count; c++)
            {
                if (!model.Columns[c].Summable)
                {
                    // The label goes in the first column only when that column is not summable.
                    totals.Add(c == 0 ? Translator.GetString("TOTAL") : (object)string.Empty);
                    continue;
                }

                double sum = 0;
                foreach (List<object> row in model.Rows)
                {
                    if (c < row.Count && row[c] is double)
                    {
                        sum += (double)row[c];
                    }
                }

                totals.Add(Number.Round(sum, 2));
            }

            return totals;
        }

        /// <summary>
        /// True si el concepto se devenga en función de las horas trabajadas — los
        /// dos métodos de hora —, de modo que en la hoja va acompañado del rate.
        /// </summary>
        private static bool IsPerHour(SalaryComponent component)
        {
            return component.Method == SalaryCalculationMethod.PerWorkedHour
                || component.Method == SalaryCalculationMethod.PerOvertimeHour;
        }

        /// <summary>
        /// Catálogo por clave, quedándose con el primero si hay repetidas.
        /// </summary>
        private static Dictionary<long, T> ById<T>(IEnumerable<T> source, Func<T, long> key)
        {
            // A null source gives an empty catalog, and duplicate keys keep the first item instead
            // of throwing.
            return (source ?? Enumerable.Empty<T>())
                .GroupBy(key)
                .ToDictionary(group => group.Key, group => group.First());
        }

        private static void Add<TKey>(Dictionary<TKey, double> map, TKey key, double value)
        {
            // Adding to an existing key accumulates instead of replacing, so repeated lines or
            // incidences are summed.
            map[key] = map.TryGetValue(key, out double current) ? current + value : value;
        }

        private static double Get<TKey>(Dictionary<TKey, double> map, TKey key)
        {
            return map.TryGetValue(key, out double value) ? value : 0;
        }

        /// <summary>
        /// Fila en construcción: recibo cruzado con jornada y tiempo no trabajado.
        /// </summary>
        private class SheetRow
        {
            public Employee Employee;
            public Contract Contract;
            public Payslip Payslip;
            public double Regime;
            public double WorkedHours;
            public double DeductedHours;

            /// <summary>Tiempo no trabajado, por incidencia, en horas.</summary>
            public Dictionary<string, double> Incidences = new Dictionary<string, double>();

            /// <summary>Importe por concepto; el 0 es el sueldo base.</summary>
            public Dictionary<long, double> Amounts = new Dictionary<long, double>();

            /// <summary>Precio por hora aplicado por concepto.</summary>
            public Dictionary<long, double> Rates = new Dictionary<long, double>();
        }
    }
}
