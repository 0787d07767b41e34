using System;

namespace Warehouse.Business.Entities;

/// <summary>
/// Thrown when an operation needs to know which terminal it comes from and
/// the request arrived without a terminal identity.
/// </summary>
public class DeviceTerminalMissingException(string operation)
    : Exception("No se puede " + operation + " sin saber de qué terminal es: la petición llegó sin identidad de terminal.")
{
    /// <summary>
    /// Kept apart from the message so handlers can branch on it without parsing the text.
    /// </summary>
    public string Operation { get; } = operation;
}
