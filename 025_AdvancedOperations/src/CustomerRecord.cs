/*
 * Holds one customer's fields behind plain get and set methods with no checks, and builds a
 * display name from the first and last names.
 */
using System;
using Warehouse.AdvancedOperations;
using Warehouse.AdvancedOperations.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;

sealed class CustomerRecord
{
    private string? code;
    private string? description;
    private long number;
    private string? firstName;
    private string? lastName;
    private string? email;
    private string? phone;
    private bool isActive;
    /// <summary>
    /// Nullable, so an unset balance stays null rather than reading as 0. By contrast, number and
    /// isActive start at 0 and false.
    /// </summary>
    private double? balance;

    public string? GetCode()
    {
        return code;
    }
    public void SetCode(string? value)
    {
        code = value;
    }
    
    public string? GetDescription()
    {
        return description;
    }
    public void SetDescription(string? value)
    {
        description = value;
    }

    public long GetNumber()
    {
        return number;
    }
    public void SetNumber(long value)
    {
        number = value;
    }

    public string? GetFirstName()
    {
        return firstName;
    }
    public void SetFirstName(string? value)
    {
        firstName = value;
    }

    public string? GetLastName()
    {
        return lastName;
    }
    public void SetLastName(string? value)
    {
        lastName = value;
    }

    /// <summary>
    /// When both names are non-blank, the result is the first name,
    /// SecurityContext.DatabaseUserSeparator and the last name. When only one is non-blank, that
    /// one is returned alone. Whitespace-only counts as missing, so "Ann" and "  " give "Ann". With
    /// neither name, the result is an empty string, never null.
    /// </summary>
    public string GetFullName()
    {
        if (!String.IsNullOrWhiteSpace(GetFirstName()) && !String.IsNullOrWhiteSpace(GetLastName()))
            return GetFirstName() + SecurityContext.DatabaseUserSeparator + GetLastName();
        if (!String.IsNullOrWhiteSpace(GetFirstName()))
            return GetFirstName()!;
        if (!String.IsNullOrWhiteSpace(GetLastName()))
            return GetLastName()!;

        return String.Empty;
    }

    public string? GetEmail()
    {
        return email;
    }
    public void SetEmail(string? value)
    {
        email = value;
    }

    public string? GetPhone()
    {
        return phone;
    }
    public void SetPhone(string? value)
    {
        phone = value;
    }

    public bool GetIsActive()
    {
        return isActive;
    }
    public void SetIsActive(bool value)
    {
        isActive = value;
    }

    public double? GetBalance()
    {
        return balance;
    }
    public void SetBalance(double? value)
    {
        balance = value;
    }
}
