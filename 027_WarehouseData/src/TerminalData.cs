using Warehouse.Data.Model;

namespace Warehouse.Data;

/// <summary>
/// What the handheld sales terminals work with: info (loyalty) cards, cash registers, terminals,
/// projects, terminal operators and the goods' terminal prices.
/// </summary>
public abstract partial class DataProvider
{
    public void AddUpdateInfKart(object card) => SaveEntity("infkart", card, true);
    /// <summary>Writes a card that is stored already; one that is not stays unsaved.</summary>
    public void UpdateInfKart(object card) => SaveEntity("infkart", card);
    public DeletePermission CanDeleteInfKart(long id) => DeletePermission.Allowed;
    public void DeleteInfKart(long id) => DeleteEntity("infkart", id);
    public LazyListModel<T> GetAllInfKart<T>() => GetEntities<T>("infkart", "Deleted = 0", "CodKart, ID");
    public T GetInfKartById<T>(long id) => GetEntityById<T>("infkart", id);
    public T GetInfKartByCode<T>(string code) => GetEntity<T>("infkart", "CodKart = @code AND Deleted = 0", new DbParam("code", code));
    public T GetInfKartByName<T>(string name) => GetEntity<T>("infkart", "Name = @name AND Deleted = 0", new DbParam("name", name));

    public void AddUpdateKassa(object register) => SaveEntity("kassa", register, true);
    /// <summary>A cash register stays while a terminal prints to it.</summary>
    public DeletePermission CanDeleteKassa(long id) => DeletePermissionByReferences(id, "posterm.IdFkassa");
    public void DeleteKassa(long id) => DeleteEntity("kassa", id);
    public LazyListModel<T> GetAllKassa<T>() => GetEntities<T>("kassa", orderBy: "Code, ID");
    public T GetKassaById<T>(long id) => GetEntityById<T>("kassa", id);
    public T GetKassaByCode<T>(string code) => GetEntity<T>("kassa", "Code = @code", new DbParam("code", code));
    public T GetKassaByName<T>(string name) => GetEntity<T>("kassa", "Name = @name", new DbParam("name", name));

    public void AddUpdatePOSterm(object terminal) => SaveEntity("posterm", terminal, true);
    public DeletePermission CanDeletePOSterm(long id) => DeletePermission.Allowed;
    public void DeletePOSterm(long id) => DeleteEntity("posterm", id);
    public LazyListModel<T> GetAllPOSterm<T>() => GetEntities<T>("posterm", orderBy: "IdPOS, ID");
    public T GetPOStermById<T>(long id) => GetEntityById<T>("posterm", id);
    public T GetPOStermByCode<T>(string code) => GetEntity<T>("posterm", "IdPOS = @code", new DbParam("code", code));
    public T GetPOStermByName<T>(string name) => GetEntity<T>("posterm", "Name = @name", new DbParam("name", name));

    public void AddUpdateProekt(object project) => SaveEntity("proekt", project, true);
    public DeletePermission CanDeleteProekt(long id) => DeletePermission.Allowed;
    public void DeleteProekt(long id) => DeleteEntity("proekt", id);
    public LazyListModel<T> GetAllProekt<T>() => GetEntities<T>("proekt", orderBy: "Code, ID");
    public T GetProektById<T>(long id) => GetEntityById<T>("proekt", id);
    public T GetProektByCode<T>(string code) => GetEntity<T>("proekt", "Code = @code", new DbParam("code", code));
    public T GetProektByName<T>(string name) => GetEntity<T>("proekt", "Name = @name", new DbParam("name", name));

    public void AddUpdateOperPos(object operatorPos) => SaveEntity("operpos", operatorPos, true);
    public DeletePermission CanDeleteOperPos(long id) => DeletePermission.Allowed;
    public void DeleteOperPos(long id) => DeleteEntity("operpos", id);
    public LazyListModel<T> GetAllOperPos<T>() => GetEntities<T>("operpos", "Deleted = 0", "Name, ID");
    public T GetOperPosById<T>(long id) => GetEntityById<T>("operpos", id);
    public T GetOperPosByName<T>(string name) => GetEntity<T>("operpos", "Name = @name AND Deleted = 0", new DbParam("name", name));

    /// <summary>The terminal prices of a good are kept under the good's id.</summary>
    public void AddUpdateCenaGoods(object prices) => SaveEntity("cenagoods", prices, true);
    public void UpdateCenaGoods(object prices) => SaveEntity("cenagoods", prices);
    public void DeleteCenaGoods(long id) => DeleteEntity("cenagoods", id);
    public T GetCenaGoodsById<T>(long id) => GetEntityById<T>("cenagoods", id);
}
