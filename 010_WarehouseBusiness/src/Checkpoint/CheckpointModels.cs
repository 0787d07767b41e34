namespace Warehouse.Business.Checkpoint;

// ============================================================================
// Control de salida — el checkpoint de piso.
// ============================================================================

/// <summary>Una bodega o sucursal que el checkpoint puede supervisar.</summary>
public sealed class CheckpointLocation
{
    public long Id { get; set; }
    public string Name { get; set; } = string.Empty;
}

/// <summary>
/// Lo que el guardia necesita al abrir la pantalla, antes de mirar nada:
/// quién es, en qué puede mover, y cuáles son los límites del sistema.
/// </summary>
public sealed class CheckpointBootstrap
{
    public long UserId { get; set; }
    public string UserName { get; set; } = string.Empty;
    public List<CheckpointLocation> Locations { get; set; } = new();
    public long DefaultLocationId { get; set; }
    /// <summary>True cuando la configuración fijó la bodega del operador.</summary>
    public bool LocationLocked { get; set; }

    /// <summary>Cada cuánto refrescar la cola sola.</summary>
    public int RefreshSeconds { get; set; } = 6;
    /// <summary>Las ventanas de tiempo que el filtro ofrece.</summary>
    public int[] HoursOptions { get; set; } = { 2, 6, 24, 72 };
    /// <summary>
    /// DefaultHours is 24, one of the values in HoursOptions, so the filter opens on an offered
    /// window.
    /// </summary>
    public int DefaultHours { get; set; } = 24;
    /// <summary>Largo máximo de la nota que el checkpoint anota en la factura.</summary>
    public int MaxNoteLength { get; set; } = 200;
}

/// <summary>
/// Una venta / cotización / pedido en la cola del checkpoint.
/// </summary>
public sealed class CheckpointDocument
{
    public long LocationId { get; set; }
    public string Location { get; set; } = string.Empty;
    public long Acct { get; set; }
    public string Number { get; set; } = string.Empty;
    public DateTime At { get; set; }
    public string Partner { get; set; } = string.Empty;
    public string Cashier { get; set; } = string.Empty;
    public int Lines { get; set; }
    public double Total { get; set; }
    /// <summary>Lo que el cliente debía todavía.</summary>
    public double Unpaid { get; set; }
    /// <summary>Estado del checkpoint: pending | released | rejected | on_hold.</summary>
    public string Status { get; set; } = "pending";
    /// <summary>Quién lo anotó y cuándo — el rastro que responde «quién dejó salir esto».</summary>
    public string MarkedBy { get; set; } = string.Empty;
    /// <summary>
    /// Null while the document has no mark; it is set together with MarkedBy.
    /// </summary>
    public DateTime? MarkedAt { get; set; }
    /// <summary>Nota libre del guardia.</summary>
    public string Note { get; set; } = string.Empty;
}

/// <summary>
/// Una línea de lo que el cliente se lleva.
/// </summary>
public sealed class CheckpointLine
{
    public long ItemId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string MUnit { get; set; } = string.Empty;
    /// <summary>Cantidad pedida.</summary>
    public double Quantity { get; set; }
    public double Price { get; set; }
    /// <summary>Líneas de servicio no llevan peso.</summary>
    public bool Physical { get; set; } = true;
    /// <summary>Si el ítem tiene foto.</summary>
    public bool HasImage { get; set; }
    /// <summary>Ya salió en despachos anteriores — lo que falta es Quantity - Exited.</summary>
    public double Exited { get; set; }
}

/// <summary>El documento más su detalle y su historial de checkpoint.</summary>
public sealed class CheckpointDetail
{
    /// <summary>
    /// Assigned with null!, so the compiler does not flag it, but a fresh CheckpointDetail holds no
    /// document until one is set.
    /// </summary>
    public CheckpointDocument Document { get; set; } = null!;
    public List<CheckpointLine> Lines { get; set; } = new();
    /// <summary>Las marcas anteriores de este mismo documento (el "quién dejó salir esto").</summary>
    public List<CheckpointMark> History { get; set; } = new();
}

/// <summary>
/// Lo que el cliente se lleva en ESTE despacho — una fila por línea.
/// <para>
/// El carrito lleva las unidades que se llevan ahora; lo que sigue en falta
/// es Quantity - Exited.
/// </para>
/// </summary>
public sealed class CheckpointExitLine
{
    public long ItemId { get; set; }
    /// <summary>Unidades de este ítem que salen en ESTE despacho.</summary>
    public double Quantity { get; set; }
}

/// <summary>Lo que el guardia manda al anotar una marca.</summary>
public sealed class CheckpointMarkRequest
{
    public long LocationId { get; set; }
    public long Acct { get; set; }
    /// <summary>released | rejected | on_hold.</summary>
    public string? Status { get; set; }
    public string? Note { get; set; }
    /// <summary>
    /// Salida sobre cuenta por cobrar: el operador confirmó conscientemente
    /// que el documento tiene saldo pendiente.
    /// </summary>
    public bool AllowUnpaid { get; set; }
    /// <summary>Lo que sale realmente en este despacho.</summary>
    public List<CheckpointExitLine> Lines { get; set; } = new();
}

/// <summary>Un error del checkpoint con código estable.</summary>
public sealed class CheckpointException : Exception
{
    public CheckpointException(string message, string? code = null) : base(message)
    {
        Code = code;
    }

    /// <summary>
    /// Code is optional and may be null, so callers must not assume every checkpoint error carries
    /// one.
    /// </summary>
    public string? Code { get; }
}
