/*
 * Stores contract types in hr_contract_types through raw SQL. CommitChanges updates the row when
 * Id is positive and inserts one otherwise. GetAll reads every row sorted by name. IsInUse counts
 * the hr_contracts rows that reference a type. Delete removes one row by id.
 */
namespace Warehouse.Business.Hr;

using System.Collections.Generic;
using Warehouse.Data;

/// <summary>
/// One contract type. Small enough to be read with Get-All into a List&lt;&gt; once.
/// </summary>
public class ContractTypeDef
{
    /// <summary>
    /// -1 marks a type not yet saved, which sends CommitChanges down the insert branch.
    /// </summary>
    public long Id { get; set; } = -1;

    public string Name { get; set; } = string.Empty;

    public bool IsActive { get; set; } = true;

    public ContractTypeDef CommitChanges()
    {
        if (Id > 0)
        {
            // IsActive is written as 1 or 0. GetAll turns any nonzero value back into true.
            BusinessDomain.DataAccessProvider.ExecuteNonQuery(
                "UPDATE hr_contract_types SET Name = @name, IsActive = @isActive WHERE ID = @id",
                new DbParam("name", Name), new DbParam("isActive", IsActive ? 1 : 0), new DbParam("id", Id));
        }
        else
        {
            BusinessDomain.DataAccessProvider.ExecuteNonQuery(
                "INSERT INTO hr_contract_types (Name, IsActive) VALUES (@name, @isActive)",
                new DbParam("name", Name), new DbParam("isActive", IsActive ? 1 : 0));
        }
        return this;
    }

    public static List<ContractTypeDef> GetAll()
    {
        var list = new List<ContractTypeDef>();
        using var reader = BusinessDomain.DataAccessProvider.ExecuteReader("SELECT ID, Name, IsActive FROM hr_contract_types ORDER BY Name");
        while (reader.Read())
        {
            // Columns are read by position, in the SELECT's order. A null Name falls back to an
            // empty string.
            list.Add(new ContractTypeDef
            {
                Id = System.Convert.ToInt64(reader.GetValue(0)),
                Name = System.Convert.ToString(reader.GetValue(1)) ?? string.Empty,
                IsActive = System.Convert.ToInt32(reader.GetValue(2)) != 0
            });
        }
        return list;
    }

    /// <summary>
    /// True when at least one contract references the type. Delete does not run this check itself.
    /// </summary>
    public static bool IsInUse(long id)
        => BusinessDomain.DataAccessProvider.ExecuteScalar<long>(
               "SELECT COUNT(*) FROM hr_contracts WHERE ContractTypeID = @id", new DbParam("id", id)) > 0;

    public static void Delete(long id)
        => BusinessDomain.DataAccessProvider.ExecuteNonQuery("DELETE FROM hr_contract_types WHERE ID = @id", new DbParam("id", id));
}
