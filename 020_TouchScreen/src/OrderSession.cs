/*
 * Holds the state of one touch-screen order: a RestaurantOrder plus the location, partner, user,
 * impersonated user, payments, discount and completion flag that go with it. LoadSession fills
 * that state from KioskSettings and resets the rest, and the constructor calls it, so a new
 * session and a reloaded one start the same way. ChangePartner and ChangeImpersonatedUser keep the
 * order's ids and names in line with the cached fields. A ManualResetEvent lets one thread block
 * in WaitUntilReady until another calls SignalReady, and ResetReady (also run by LoadSession) arms
 * it again.
 */
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data.Model;
using System;
using System.Threading;

internal sealed class OrderSession
{
    private string language;
    private RestaurantOrder order;
    private Partner partner;
    private Location location;
    private User user;
    private User impersonatedUser;
    private bool canImpersonate;
    private bool userHasAccess;
    /// <summary>
    /// Null means no impersonated user is set. It then falls back to userHasAccess in
    /// HasAccessOrDefault.
    /// </summary>
    private bool? impersonatedUserHasAccess;
    private IManageableListModel<Payment> payments;
    private double discount;
    private bool isCompleted;
    private bool readyResult;
    private readonly ManualResetEvent readyEvent = new ManualResetEvent(false);

    public OrderSession(KioskSettings settings)
    {
        this.LoadSession(settings);
    }

    public string GetLanguage()
    {
        return this.language;
    }

    public void SetLanguage(string value)
    {
        this.language = value;
    }

    public RestaurantOrder GetOrder()
    {
        return this.order;
    }

    public void SetOrder(RestaurantOrder value)
    {
        this.order = value;
    }

    public Partner GetPartner()
    {
        return this.partner;
    }

    public void SetPartner(Partner value)
    {
        this.partner = value;
    }

    public Location GetLocation()
    {
        return this.location;
    }

    public void SetLocation(Location value)
    {
        this.location = value;
    }

    public User GetUser()
    {
        return this.user;
    }

    public void SetUser(User value)
    {
        this.user = value;
    }

    public User GetImpersonatedUser()
    {
        return this.impersonatedUser;
    }

    public void SetImpersonatedUser(User value)
    {
        this.impersonatedUser = value;
    }

    public bool GetCanImpersonate()
    {
        return this.canImpersonate;
    }

    /// <summary>
    /// The impersonated user's access overrides the session user's access whenever it has a value.
    /// For example, user true and impersonated false gives false; with impersonation unset it gives
    /// the user's own true.
    /// </summary>
    public bool HasAccessOrDefault()
    {
        bool? hasAccess = this.impersonatedUserHasAccess;
        if (!hasAccess.HasValue)
        {
            return this.userHasAccess;
        }
        return hasAccess.GetValueOrDefault();
    }

    public IManageableListModel<Payment> GetPayments()
    {
        return this.payments;
    }

    public void SetPayments(IManageableListModel<Payment> value)
    {
        this.payments = value;
    }

    public double GetDiscount()
    {
        return this.discount;
    }

    public void SetDiscount(double value)
    {
        this.discount = value;
    }

    public bool GetIsCompleted()
    {
        return this.isCompleted;
    }

    public void SetIsCompleted(bool value)
    {
        this.isCompleted = value;
    }

    /// <summary>
    /// Blocks until SignalReady sets the event. The event stays set until ResetReady, so later
    /// calls return at once with the last result.
    /// </summary>
    public bool WaitUntilReady()
    {
        this.readyEvent.WaitOne();
        return this.readyResult;
    }

    public void LoadSession(KioskSettings settings)
    {
        this.SetLanguage(settings.Language);
        this.order = new RestaurantOrder();
        // Missing ids in the settings fall back to id 1 for location, partner and user. Each
        // entity's id and name are copied onto the new order.
        this.location = Warehouse.Business.Entities.Location.Cache.GetById(settings.LocationId ?? 1L);
        this.order.Location = this.location.Name;
        this.order.LocationId = this.location.Id;
        this.partner = Partner.Cache.GetById(settings.DefaultPartnerId ?? 1L);
        this.order.PartnerName = this.partner.Name;
        this.order.PartnerId = this.partner.Id;
        this.user = Warehouse.Business.Entities.User.Cache.GetById(settings.UserId ?? 1L);
        this.order.UserName = this.user.Name;
        this.order.UserId = this.user.Id;
        this.userHasAccess = this.user.HasAccess(StringDecoder.Decode(-56749752)) || this.user.HasAccess(StringDecoder.Decode(-56749652));
        // The logged-in user comes from BusinessDomain and is kept apart from the session user
        // taken from the settings.
        this.order.LoggedUserId = Warehouse.Business.BusinessDomain.LoggedInUser.Id;
        this.order.LoggedUserName = Warehouse.Business.BusinessDomain.LoggedInUser.Name;
        this.payments = null;
        this.discount = 0.0;
        this.isCompleted = false;
        this.impersonatedUser = null;
        this.canImpersonate = false;
        this.impersonatedUserHasAccess = null;
        // Re-arms the ready event so a reloaded session waits for a fresh SignalReady.
        this.ResetReady();
    }

    public void ChangePartner(Partner partner)
    {
        // The loyalty provider is applied before the same-partner check, so it runs even when the
        // partner does not change.
        LoyaltyProvider.GetActive().ApplyPartner(this.order, partner);
        if (partner != null && this.partner != null && partner.Id == this.partner.Id)
        {
            return;
        }
        this.order.PartnerId = partner.Id;
        this.order.PartnerName = partner.Name;
        this.order.PartnerName2 = partner.Name2;
        // The rules are applied again for the new partner.
        PriceRule.ApplyBeforeOperationSaved(this.order, null, false, null);
        this.partner = partner;
    }

    public void ChangeImpersonatedUser(User user)
    {
        this.impersonatedUser = user;
        if (user != null)
        {
            // A null user clears the impersonated user and both access flags. The order's
            // ImpersonatedUserId is only written for a non-null user.
            this.order.ImpersonatedUserId = new long?(user.Id);
        }
        this.canImpersonate = user?.HasAccess(StringDecoder.Decode(-56749665)) ?? false;
        this.impersonatedUserHasAccess = user == null ? (bool?) null : (user.HasAccess(StringDecoder.Decode(-56749752)) || user.HasAccess(StringDecoder.Decode(-56749652)));
    }

    public void ResetReady()
    {
        this.readyEvent.Reset();
    }

    public void SignalReady(bool ready)
    {
        // The result is stored before the event is set, so a thread woken in WaitUntilReady reads
        // the value passed here.
        this.readyResult = ready;
        this.readyEvent.Set();
    }
}
