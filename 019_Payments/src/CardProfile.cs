/*
 * Holds a card's profile as read from or written to JSON with Newtonsoft.Json. It covers
 * identifying data such as track contents, PAN and UID, the card's currencies and technologies, a
 * set of permission flags and three installment ranges. The class has no logic: every property is
 * a plain auto-property whose JSON key comes from its JsonProperty attribute.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

sealed class CardProfile
{
    public CardProfile()
    {
    }

    /// <summary>
    /// Serialization matches on the attribute key, not the property name, so a property can be
    /// renamed freely while changing a key alters the JSON contract.
    /// </summary>
    [JsonProperty("hash")]
    public string Hash
    {
        get;
        set;
    }

    [JsonProperty("track1")]
    public string Track1
    {
        get;
        set;
    }

    [JsonProperty("track2")]
    public string Track2
    {
        get;
        set;
    }

    [JsonProperty("track3")]
    public string Track3
    {
        get;
        set;
    }

    [JsonProperty("PAN")]
    public string Pan
    {
        get;
        set;
    }

    [JsonProperty("cardType")]
    public string CardType
    {
        get;
        set;
    }

    [JsonProperty("currencyCode")]
    public string CurrencyCode
    {
        get;
        set;
    }

    /// <summary>
    /// The three list properties start as null and stay null when their key is missing from the
    /// JSON, so readers need a null check before iterating.
    /// </summary>
    [JsonProperty("additionalCurrencyCodes")]
    public List<string> AdditionalCurrencyCodes
    {
        get;
        set;
    }

    [JsonProperty("cardData")]
    public List<CardDataRequest> CardData
    {
        get;
        set;
    }

    [JsonProperty("cardTechs")]
    public List<string> CardTechs
    {
        get;
        set;
    }

    [JsonProperty("UID")]
    public string Uid
    {
        get;
        set;
    }

    /// <summary>
    /// Each flag from here on is false when its key is absent, since bool defaults to false.
    /// </summary>
    [JsonProperty("loyCard")]
    public bool LoyaltyCard
    {
        get;
        set;
    }

    [JsonProperty("allowAuthorize")]
    public bool AllowAuthorize
    {
        get;
        set;
    }

    [JsonProperty("allowPreAuthorize")]
    public bool AllowPreAuthorize
    {
        get;
        set;
    }

    [JsonProperty("allowRefund")]
    public bool AllowRefund
    {
        get;
        set;
    }

    [JsonProperty("fullAmountOnly")]
    public bool FullAmountOnly
    {
        get;
        set;
    }

    [JsonProperty("noDiscounts")]
    public bool NoDiscounts
    {
        get;
        set;
    }

    [JsonProperty("reqPANL4Digit")]
    public bool ReqPanL4Digit
    {
        get;
        set;
    }

    [JsonProperty("reqOriginalData")]
    public bool ReqOriginalData
    {
        get;
        set;
    }

    [JsonProperty("connected")]
    public bool Connected
    {
        get;
        set;
    }

    [JsonProperty("allowCashBack")]
    public bool AllowCashBack
    {
        get;
        set;
    }

    [JsonProperty("allowInstallmentIssuer")]
    public bool AllowInstallmentIssuer
    {
        get;
        set;
    }

    [JsonProperty("installmentFormIssuer")]
    public ValueRange InstallmentFormIssuer
    {
        get;
        set;
    }

    [JsonProperty("allowInstallmentMerchant")]
    public bool AllowInstallmentMerchant
    {
        get;
        set;
    }

    [JsonProperty("installmentFormMerchant")]
    public ValueRange InstallmentFormMerchant
    {
        get;
        set;
    }

    /// <summary>
    /// The key is spelled differently from the property name; code reading the JSON by key must use
    /// the attribute's spelling.
    /// </summary>
    [JsonProperty("allowInstallmentAcquirier")]
    public bool AllowInstallmentAcquirer
    {
        get;
        set;
    }

    [JsonProperty("installmentFormAcquirer")]
    public ValueRange InstallmentFormAcquirer
    {
        get;
        set;
    }
}
