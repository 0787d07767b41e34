/*
 * Connects the touch-screen sale flow to a remote loyalty service through JSON requests over HTTP,
 * each signed with a short-lived JWT. A card lookup loads the member's program into the shared
 * program field, and the UI overrides record chosen discount and coupon codes in each operation's
 * "LoyaltyProperty" JSON string. A price-rule event handler turns those recorded codes into price
 * rules, using the cached program and the cached coupon list. A background thread, started by
 * Initialize and stopped by Release, walks saved sales whose property is still Processing and
 * pushes them to the service through the statuses Modifying, DiscountApply, CouponApply and
 * Finalize. Initialize must run first, because it loads the credentials that sign every request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using IdentityModel = System.IdentityModel.Tokens.Jwt;
using SecurityModel = Microsoft.IdentityModel.Tokens;

internal sealed partial class LoyaltyDiscountProvider : LoyaltyProvider
{
	/// <summary>
	/// Credentials and partner id are read from the add-in settings in Initialize; the user name
	/// and password feed every token built by GenerateWebToken().
	/// </summary>
	private string userName;
	private string password;
	private long partnerId;
	/// <summary>
	/// Program of the member seen most recently. A card lookup replaces it, and so does resolving
	/// an operation that carries a different member id. The price-rule handler reads it without
	/// fetching.
	/// </summary>
	private LoyaltyInfo program;
	/// <summary>
	/// Coupons of one member, tagged with that member's id through LoyaltyId, so
	/// GetCouponsFromOperation refetches only when the member changes.
	/// </summary>
	private LoyaltyRequest couponRequest;
	/// <summary>
	/// Countdown of short 5-second waits. After a pass that handled a sale it is set to 3, so the
	/// worker polls quickly three more times before going back to 30 seconds.
	/// </summary>
	private int syncRetryRequested;
	private Thread asyncThread;
	/// <summary>
	/// Read by the worker loop on each turn; Release sets it and then signals the event so the loop
	/// sees it.
	/// </summary>
	private bool stopThread;
	/// <summary>
	/// Lets Release cut short any of the worker's timed waits, which range from 5 seconds up to 5
	/// minutes.
	/// </summary>
	private readonly AutoResetEvent setting = new AutoResetEvent(false);

	public override string GetCode() => StringDecoder.Decode(-56750443);

	public override string GetDisplayName() => "FileService";

	public override bool SupportsFeatureA() => true;

	public override bool SupportsFeatureB() => true;

	public override string GetFeatureBText() => Translator.GetString("Donosi popust");

	public override bool SupportsFeatureC() => true;

	public override bool SupportsFeatureD() => true;

	public override bool SupportsFeatureE() => true;

	public override bool SupportsFeatureF() => true;

	public override bool SupportsFeatureG() => true;

	/// <summary>
	/// Loads the settings, hooks the price-rule event and starts the sync thread. It can run more
	/// than once without doubling the work.
	/// </summary>
	protected override void Initialize()
	{
		this.userName = TouchScreenConfig.Addin.LoyaltyProviderUserName;
		this.password = TouchScreenConfig.Addin.LoyaltyProviderPassword;
		this.partnerId = TouchScreenConfig.Addin.LoyaltyProviderPartnerId;
		// Removing before adding keeps a repeated Initialize from subscribing the handler twice,
		// which would add every price rule twice.
		PriceRule.GettingPriceRulesForOperation -= this.PriceRule_GettingPriceRulesForOperation;
		PriceRule.GettingPriceRulesForOperation += this.PriceRule_GettingPriceRulesForOperation;
		// The thread is created only when none exists; Release nulls the field, so a later
		// Initialize starts a fresh one.
		if (this.asyncThread == null)
		{
			this.stopThread = false;
			this.asyncThread = new Thread(this.Worker) { Name = "DVELoyAsync" };
			this.asyncThread.Start();
		}
	}

	/// <summary>
	/// Must follow Initialize, because the thread field is used without a null check. The stop flag
	/// is set before the event is signalled, so the woken worker leaves its loop.
	/// </summary>
	protected override void Release()
	{
		this.stopThread = true;
		this.setting.Set();
		// Gives the worker 5 seconds to finish its current step before it is aborted.
		if (!this.asyncThread.Join(5000))
		{
			this.asyncThread.Abort();
		}
		this.asyncThread = null;
		PriceRule.GettingPriceRulesForOperation -= this.PriceRule_GettingPriceRulesForOperation;
	}

	/// <summary>
	/// Adds price rules for every discount and coupon code recorded on the operation. Discount
	/// codes are looked up only in the cached program and coupon codes only in the cached coupon
	/// list, so a code with no match in those caches adds nothing.
	/// </summary>
	private void PriceRule_GettingPriceRulesForOperation(object sender, PriceRulesForOperationEventArgs e)
	{
		var loyaltyString = e.Operation?.GetStringPropertyValue("LoyaltyProperty");
		if (string.IsNullOrWhiteSpace(loyaltyString))
		{
			return;
		}

		var loyaltyData = Newtonsoft.Json.JsonConvert.DeserializeObject<LoyaltyPropertyData>(loyaltyString);
		// An operation without a member id gets no loyalty rules, even if codes are present.
		if (string.IsNullOrWhiteSpace(loyaltyData.Id))
		{
			return;
		}

		if (loyaltyData.AppliedDiscounts != null && loyaltyData.AppliedDiscounts.Count > 0)
		{
			foreach (var discountId in loyaltyData.AppliedDiscounts)
			{
				var discount = this.program?.LoyaltyDiscounts?.FirstOrDefault(add => add.DiscountCode == discountId);
				if (discount != null)
				{
					e.PriceRules.AddRange(discount.BuildPriceRules());
				}
			}
		}

		if (loyaltyData.AppliedCoupons != null && loyaltyData.AppliedCoupons.Count > 0)
		{
			foreach (string couponCode in loyaltyData.AppliedCoupons)
			{
				var coupon = this.couponRequest?.Items?.FirstOrDefault(coupan => coupan.Code == couponCode);
				if (coupon != null)
				{
					e.PriceRules.AddRange(coupon.ToPriceRules());
				}
			}
		}
	}

	/// <summary>
	/// Loops until stopped. Each pass pushes every pending sale through the remaining stages, then
	/// sleeps. Any exception ends the pass, including the sales not yet reached, and is followed by
	/// a 5-minute wait.
	/// </summary>
	private void Worker()
	{
		while (!this.stopThread)
		{
			try
			{
				// No workstation yet means no data to sync; it checks again every 30 seconds.
				if (BusinessDomain.CurrentWorkstation == null)
				{
					this.setting.WaitOne((int)TimeSpan.FromSeconds(30).TotalMilliseconds);
					continue;
				}

				// Pending sales are handled in order of operation number, so older sales reach the
				// service first.
				var notSyncedLoyalty = OperationProperty.GetAll(OperationType.Sale, key: "LoyaltyProperty", status: OperationProperty.StatusType.Processing).OrderBy(add => add.OperationNumber).ToList();
				foreach (var operationProperty in notSyncedLoyalty)
				{
					// Entries with no number, with operation number -3 or with an empty value are
					// left as they are and stay in the Processing set.
					if (!operationProperty.OperationNumber.HasValue || operationProperty.OperationNumber == -3 || string.IsNullOrWhiteSpace(operationProperty.StringValue))
					{
						continue;
					}

					var sale = Sale.GetById(operationProperty.OperationNumber.Value);
					// A property whose sale no longer exists is marked Error, so later queries
					// stop returning it.
					if (sale == null)
					{
						operationProperty.Status = OperationProperty.StatusType.Error;
						operationProperty.CommitChanges();
						continue;
					}

					var loyaltyPropertyString = operationProperty.StringValue;
					var loyaltyProperty = Newtonsoft.Json.JsonConvert.DeserializeObject<LoyaltyPropertyData>(loyaltyPropertyString);

					// The status checks follow one another, so one pass can take a sale from
					// Modifying to Finalize. Each stage commits its new status, and a throw later
					// on leaves the earlier stages saved; the next pass resumes at the stage that
					// failed.
					if (loyaltyProperty.Status == "Modifying")
					{
						var sendData = new SaleReceipt3(sale);
						if (loyaltyProperty.AppliedDiscounts?.Count > 0)
						{
							// When discounts were redeemed, the transaction is sent with the
							// NoPointsEarn action.
							sendData.Actions.Add("NoPointsEarn");
						}

						if (!this.ModifyTransaction(loyaltyProperty.Id, sendData))
						{
							throw new CommandExceptionBase("Problem!!!");
						}

						loyaltyProperty.Status = "DiscountApply";
						loyaltyPropertyString = Newtonsoft.Json.JsonConvert.SerializeObject(loyaltyProperty);
						operationProperty.StringValue = loyaltyPropertyString;
						operationProperty.CommitChanges();
					}

					if (loyaltyProperty.Status == "DiscountApply")
					{
						if (loyaltyProperty.AppliedDiscounts?.Count > 0)
						{
							// Each discount is a separate request. If the second of two fails, the
							// status stays DiscountApply and the retry sends both again, the first
							// one included.
							foreach (string appliedDiscount in loyaltyProperty.AppliedDiscounts)
							{
								if (!this.ApplyDiscount(loyaltyProperty.Id, new SaleReceiptPayload(sale) { DiscountCode = appliedDiscount }))
								{
									throw new CommandExceptionBase("Problem!!!");
								}
							}
						}
						
						loyaltyProperty.Status = "CouponApply";
						loyaltyPropertyString = Newtonsoft.Json.JsonConvert.SerializeObject(loyaltyProperty);
						operationProperty.StringValue = loyaltyPropertyString;
						operationProperty.CommitChanges();
					}

					if (loyaltyProperty.Status == "CouponApply")
					{
						if (loyaltyProperty.AppliedCoupons?.Count > 0)
						{
							foreach (string appliedCoupon in loyaltyProperty.AppliedCoupons)
							{
								if (!this.ApplyCoupon(loyaltyProperty.Id, new SaleReceipt2(sale) { CouponCode = appliedCoupon }))
								{
									throw new CommandExceptionBase("Problem!!!");
								}
							}
						}
						
						loyaltyProperty.Status = "Finalize";
						loyaltyPropertyString = Newtonsoft.Json.JsonConvert.SerializeObject(loyaltyProperty);
						operationProperty.StringValue = loyaltyPropertyString;
						// Only this stage marks the property Completed, which takes it out of the
						// Processing query.
						operationProperty.Status = OperationProperty.StatusType.Completed;
						operationProperty.CommitChanges();
					}

					// Example: a pass that handles one sale sets this to 3. The next three waits
					// last 5 seconds (3→2→1→0), and later passes with nothing to do wait 30
					// seconds.
					this.syncRetryRequested = 3;
				}

				if (this.syncRetryRequested > 0)
				{
					this.syncRetryRequested--;
					this.setting.WaitOne(5000);
				}
				else
				{
					this.setting.WaitOne((int)TimeSpan.FromSeconds(30).TotalMilliseconds);
				}
			}
			catch (Exception ex)
			{
				// The 5-minute back-off also slows the retry of the stage that failed; Release can
				// still wake the thread at once.
				ErrorHandling.LogException(ex);
				this.setting.WaitOne((int)TimeSpan.FromMinutes(5).TotalMilliseconds);
			}
		}
	}

	/// <summary>
	/// Any card the service recognises maps to the one configured partner, with the member's
	/// program cached. An unknown card clears the cache and is left to the base lookup.
	/// </summary>
	public override Partner FindPartnerByCard(string code)
	{
		var myProgram = this.GetLoyaltyProgramFromFile(code);
		if (myProgram != null)
		{
			this.program = myProgram;
			return Partner.Cache.GetById(this.partnerId);
		}

		this.program = null;
		return base.FindPartnerByCard(code);
	}

	public override void ApplyPartner(global::Warehouse.Business.Operations.Operation operation, Partner partner)
	{
		// Acts only for the configured loyalty partner and only after a card lookup has loaded a
		// member.
		if (partner?.Id == this.partnerId && operation != null)
		{
			if (this.program?.Loyalty?.MemberId != null)
			{
				const string sqlFormat = @"SELECT ""Value"" FROM ""[dbo]"".""OperationProperty"" WHERE ""Key"" = 'LoyaltyProperty' AND ""StringValue"" LIKE '%""Id"":""{0}"",%' COLLATE Latin1_General_100_CS_AS AND ""OperationType"" = @0 ORDER BY ""LoyaltyAccountCreationDate"" DESC;";
				var date = BusinessDomain.Today;
				var sqlString = string.Format(sqlFormat, this.program.Loyalty.MemberId.Replace("'", "''"));
				// Finds a Finalize-status sale of the same member whose timestamp falls between
				// yesterday and the day after tomorrow, counted from the business date.
				var tempLoyaltyOperationProperty = OperationProperty.GetAll(OperationType.Sale, key: "LoyaltyProperty", stringValueContains: $"\"Id\":\"{this.program.Loyalty.MemberId}\",").Where(p => p.Timestamp >= date.AddDays(-1) && p.Timestamp < date.AddDays(2)).FirstOrDefault(add => add.StringValue.Contains("\"Status\":\"Finalize\""));

				var loyaltyPropertyString = operation.GetStringPropertyValue("LoyaltyProperty");
				// A sale without a property starts at Modifying, the first stage the worker
				// processes.
				var loyaltyProperty = !string.IsNullOrWhiteSpace(loyaltyPropertyString) ? Newtonsoft.Json.JsonConvert.DeserializeObject<LoyaltyPropertyData>(loyaltyPropertyString) : new LoyaltyPropertyData { Status = "Modifying" };
				loyaltyProperty.Id = this.program.Loyalty.MemberId;
				if (tempLoyaltyOperationProperty != null)
				{
					var tempLoyaltyProperty = Newtonsoft.Json.JsonConvert.DeserializeObject<LoyaltyPropertyData>(tempLoyaltyOperationProperty.StringValue);
					// Copies the discounts of that earlier sale that the current program still
					// lists. Example: the earlier sale holds D1 and D2 and the program lists only
					// D1, so only D1 is added.
					foreach (string appliedDiscount in tempLoyaltyProperty.AppliedDiscounts ?? new HashSet<string>())
					{
						var discount = this.program.LoyaltyDiscounts.FirstOrDefault(check => check.DiscountCode == appliedDiscount);
						if (discount == null)
						{
							continue;
						}

						loyaltyProperty.AppliedDiscounts ??= new HashSet<string>();

						loyaltyProperty.AppliedDiscounts.Add(discount.DiscountCode);
					}
				}

				operation.SetPropertyValue("LoyaltyProperty", Newtonsoft.Json.JsonConvert.SerializeObject(loyaltyProperty), true);
			}
		}

		base.ApplyPartner(operation, partner);
	}

	/// <summary>
	/// Records the coupon on the operation when it passes the checks. Returns true only if the
	/// member's coupon list has this code and the operation already carries a loyalty property,
	/// which ApplyPartner creates.
	/// </summary>
	public override bool CanApplyCode(global::Warehouse.Business.Operations.Operation operation, string couponId)
	{
		var couponEntry = this.GetCouponsFromOperation(operation);
		if (couponEntry == null)
		{
			return false;
		}

		var loyaltyCoupon = couponEntry.Items.FirstOrDefault(add => add.Code == couponId);
		if (loyaltyCoupon == null)
		{
			return false;
		}

		string loyaltyString = operation.GetStringPropertyValue("LoyaltyProperty");
		if (string.IsNullOrWhiteSpace(loyaltyString))
		{
			return false;
		}

		var loyaltyData = Newtonsoft.Json.JsonConvert.DeserializeObject<LoyaltyPropertyData>(loyaltyString);
		loyaltyData.AppliedCoupons ??= new HashSet<string>();
		loyaltyData.AppliedCoupons.Add(loyaltyCoupon.Code);
		operation.SetPropertyValue("LoyaltyProperty", Newtonsoft.Json.JsonConvert.SerializeObject(loyaltyData), true);
		return true;
	}

	/// <summary>
	/// An operation with no resolvable member is not eligible. One that already holds a redeemed
	/// discount is eligible only when sticker exchange is allowed.
	/// </summary>
	public override bool IsEligible(global::Warehouse.Business.Operations.Operation operation)
	{
		if (this.GetLoyaltyProgramFromOperation(operation) == null)
		{
			return false;
		}

		string loyaltyString = operation.GetStringPropertyValue("LoyaltyProperty");
		if (string.IsNullOrWhiteSpace(loyaltyString))
		{
			return true;
		}

		var loyaltyData = Newtonsoft.Json.JsonConvert.DeserializeObject<LoyaltyPropertyData>(loyaltyString);
		if (loyaltyData?.AppliedDiscounts != null && loyaltyData.AppliedDiscounts.Count > 0 && !TouchScreenConfig.Addin.LoyaltyProviderAllowStickersExchange)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Begins with the base message. Once discounts are applied it appends only their names;
	/// otherwise it appends the points and the number of active discounts.
	/// </summary>
	public override string GetDiscountText(global::Warehouse.Business.Operations.Operation operation)
	{
		var statusString = Translator.GetString("Loyalty kartica nema koristi od ovog računa");
		var program = this.GetLoyaltyProgramFromOperation(operation);
		if (program == null)
		{
			return statusString;
		}

		string loyaltyString = operation.GetStringPropertyValue("LoyaltyProperty");
		if (!string.IsNullOrWhiteSpace(loyaltyString))
		{
			var loyaltyData = Newtonsoft.Json.JsonConvert.DeserializeObject<LoyaltyPropertyData>(loyaltyString);
			if (loyaltyData?.AppliedDiscounts != null && loyaltyData.AppliedDiscounts.Count > 0)
			{
				statusString += string.Join(string.Empty, program.LoyaltyDiscounts.Where(add => loyaltyData.AppliedDiscounts.Contains(add.DiscountCode)).Select(add => "\n" + add.Name));
				return statusString;
			}
		}

		if (program.Loyalty?.PosPoints > 0)
		{
			statusString += "\n" + string.Format(Translator.GetString("Na računu se ostvaruje {0} bodova"), program.Loyalty.PosPoints);
		}

		// A discount counts as active when it has no end date or its end date is later than the
		// business clock. Example: end dates of none, yesterday and next week give 2.
		var appliedDiscounts = program.LoyaltyDiscounts?.Count(add => !add.ValidUntil.HasValue || add.ValidUntil > BusinessDomain.Now);
		if (appliedDiscounts > 0)
		{
			statusString += "\n" + string.Format(Translator.GetString("Moguće ostvariti {0} aktivnih popusta"), appliedDiscounts);
		}

		return statusString;
	}

	/// <summary>
	/// Active discounts are offered only while none is applied, so this list lets at most one
	/// discount per sale be chosen. The sticker option is added without a code, which is how
	/// AddLoyaltyLine tells it apart.
	/// </summary>
	public override List<LoyaltyOption> GetLoyaltyLines(global::Warehouse.Business.Operations.Operation operation)
	{
		var program = this.GetLoyaltyProgramFromOperation(operation);
		if (program == null)
		{
			return base.GetLoyaltyLines(operation);
		}

		var list = new List<LoyaltyOption>();
		if (program.LoyaltyDiscounts != null)
		{
			string loyaltyString = operation.GetStringPropertyValue("LoyaltyProperty");
			if (!string.IsNullOrWhiteSpace(loyaltyString))
			{
				var loyaltyData = Newtonsoft.Json.JsonConvert.DeserializeObject<LoyaltyPropertyData>(loyaltyString);
				if (loyaltyData?.AppliedDiscounts == null || loyaltyData.AppliedDiscounts.Count == 0)
				{
					list.AddRange(program.LoyaltyDiscounts.Where(add => !add.ValidUntil.HasValue || add.ValidUntil > BusinessDomain.Now).Select(add =>
					{
						var option = new LoyaltyOption();
						option.SetCode(add.DiscountCode);
						// The label reads as points in brackets, then the translated text, then
						// the discount name.
						option.SetLabel(string.Format("[{2}] {1} - {0}", add.Name, Translator.GetString("SAD UKLANJA OZNAKU LOYALTY KARTICE", StringDecoder.Decode(-56750407)), add.LoyaltyPoints));
						return option;
					}));
				}
			}
		}

		if (TouchScreenConfig.Addin.LoyaltyProviderAllowStickersExchange)
		{
			var stickersOption = new LoyaltyOption();
			stickersOption.SetLabel(Translator.GetString("LoyaltyStickers!"));
			list.Add(stickersOption);
		}

		return list;
	}

	public override void AddLoyaltyLine(global::Warehouse.Business.Operations.Operation operation, LoyaltyOption item)
	{
		// An option without a code is the sticker exchange. It opens a dialog, posts the earned
		// points, and leaves the operation's loyalty property unchanged.
		if (item.GetCode() == null)
		{
			var program = this.GetLoyaltyProgramFromOperation(operation);
			if (program == null)
			{
				return;
			}

			int earnedPoints;
			int usedStickers;
			using (var window = new StickersExchangeDialog())
			{
				if (window.Run() != Gtk.ResponseType.Ok)
				{
					return;
				}

				earnedPoints = window.CalculatePoints();
				usedStickers = window.ReadStickerCount();
			}

			// TimeSpent is today's local date as eight digits followed by four zeros. The note
			// joins the sticker count and the cashier's name with a slash.
			var addPointsResult = this.ISendTransactionRequest(StringDecoder.Decode(-56751000) + WebUtility.UrlEncode(program.Loyalty.MemberId), new TimeRecordPayload()
			{
				TimeSpent = DateTime.Now.ToString("yyyyMMdd") + "0000",
				Points = earnedPoints,
				Note = string.Format("{0}/{1}", usedStickers, BusinessDomain.LoggedInUser.Name),
				StoreType = "Loyal"
			});
			if (addPointsResult)
			{
				// Adding the points to the cached program lets GetDiscountText show the new total
				// without fetching the program again.
				program.Loyalty.PosPoints += earnedPoints;
			}
			else
			{
				Warehouse.Presentation.Dialogs.MessageError.ShowDialog(Translator.GetString("Neuspjesno skupljanje loyalty bodova!"), ErrorSeverity.Warning, null, MessageButtons.Ok);
			}

			return;
		}

		var loyaltyDiscount = this.GetLoyaltyProgramFromOperation(operation)?.LoyaltyDiscounts?.FirstOrDefault(add => add.DiscountCode == item.GetCode());
		if (loyaltyDiscount == null)
		{
			return;
		}

		// A discount can be recorded only on an operation that already has a loyalty property.
		var loyaltyString = operation.GetStringPropertyValue("LoyaltyProperty");
		if (string.IsNullOrWhiteSpace(loyaltyString))
		{
			return;
		}

		var loyaltyData = Newtonsoft.Json.JsonConvert.DeserializeObject<LoyaltyPropertyData>(loyaltyString);
		loyaltyData.AppliedDiscounts ??= new HashSet<string>();
		loyaltyData.AppliedDiscounts.Add(item.GetCode());
		operation.SetPropertyValue("LoyaltyProperty", Newtonsoft.Json.JsonConvert.SerializeObject(loyaltyData), true);
	}

	/// <summary>
	/// Returns the member's coupon list and refetches it only when the cached list belongs to
	/// another member. A failed fetch returns null and leaves the older cache in place.
	/// </summary>
	private LoyaltyRequest GetCouponsFromOperation(global::Warehouse.Business.Operations.Operation operation)
	{
		var loyaltyInfo = this.GetLoyaltyProgramFromOperation(operation);
		if (loyaltyInfo?.Loyalty == null)
		{
			return null;
		}

		if (this.couponRequest?.LoyaltyId != loyaltyInfo.Loyalty.MemberId)
		{
			var loyaltyUserid = loyaltyInfo.Loyalty.MemberId;
			// Only the first page of up to 200 coupons is requested. It is filtered to active
			// coupons whose code contains "Loyal".
			var filter = new PagedQuery
			{
				Page = 0,
				PageSize = 200
			};
			filter.AttributeFilters = new FilterGroup()
			{
				Logic = @"And",
				Filters = new[]
				{
					new FilterRule()
					{
						Field = "Active",
						Value = "true"
					},
					new FilterRule()
					{
						Field = "CouponCode",
						Operator = "Contains",
						Value = "Loyal"
					},
					new FilterRule()
					{
						Field = "CustomerId",
						Value = StringDecoder.Decode(-56750824)
					}
				}
			};
			var customer = this.GetCoupon(loyaltyUserid, filter);
			if (customer == null)
			{
				return null;
			}

			this.couponRequest = customer;
		}

		return this.couponRequest;
	}

	/// <summary>
	/// Resolves the program of the member id stored on the operation. The cache is reused for the
	/// same member; otherwise the program is fetched and replaces it. A failed fetch returns null
	/// but keeps the previous cache.
	/// </summary>
	private LoyaltyInfo GetLoyaltyProgramFromOperation(global::Warehouse.Business.Operations.Operation operation)
	{
		if (operation == null)
		{
			return null;
		}

		string loyaltyString = operation.GetStringPropertyValue("LoyaltyProperty");
		if (string.IsNullOrWhiteSpace(loyaltyString))
		{
			return null;
		}

		var loyaltyData = Newtonsoft.Json.JsonConvert.DeserializeObject<LoyaltyPropertyData>(loyaltyString);

		if (string.IsNullOrWhiteSpace(loyaltyData.Id))
		{
			return null;
		}

		if (this.program?.Loyalty?.MemberId != loyaltyData.Id)
		{
			var program = this.GetLoyaltyProgramFromFile(loyaltyData.Id);

			if (program == null)
			{
				return null;
			}

			this.program = program;
		}

		return this.program;
	}

	/// <summary>
	/// The worker's three stages each POST to their own endpoint, with the member id URL-encoded
	/// into the path.
	/// </summary>
	private bool ModifyTransaction(string userid, SaleReceipt3 data)
	{
		return this.ISendTransactionRequest($"/api/Transactions/{WebUtility.UrlEncode(userid)}", data);
	}

	private bool ApplyDiscount(string userid, SaleReceiptPayload data)
	{
		return this.ISendTransactionRequest($"/api/Discounts/{WebUtility.UrlEncode(userid)}", data);
	}

	private bool ApplyCoupon(string userid, SaleReceipt2 data)
	{
		return this.ISendTransactionRequest($"/api/Coupons/{WebUtility.UrlEncode(userid)}", data);
	}

	/// <summary>
	/// Sends a body only when data is given, which is how GET lookups are made. Any failure returns
	/// default(T), so callers get null both for "not found" and for a failed request.
	/// </summary>
	private T ISendTransactionRequest<T>(string path, object data, string method)
	{

		var request = (HttpWebRequest)WebRequest.Create(new Uri(GetServiceUrl() + path));
		request.ContentType = "application/json";
		request.Method = method;
		// A new token is built for every request because each one expires after a minute.
		request.Headers["Authorization"] = $"JWT {GenerateWebToken()}";

		try
		{
			if (data != null)
			{
				byte[] bytePostData = Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(data));
				using (var stream = request.GetRequestStream())
				{
					stream.Write(bytePostData, 0, bytePostData.Length);
					stream.Close();
				}
			}

			// HttpWebRequest raises a WebException for error status codes, so such replies end up
			// in the catch below, and their body is logged.
			using (var response = request.GetResponse())
			using (var responseStream = response.GetResponseStream())
			using (var reader = new System.IO.StreamReader(responseStream))
			{
				var htmlResponse = reader.ReadToEnd();
				var serverResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(htmlResponse);
				return serverResponse;
			}
		}
		catch (WebException ex)
		{
			ErrorHandling.LogException(ex);
			using (var responseEx = ex.Response)
			{
				if (responseEx != null)
				{
					using (var errorStream = responseEx.GetResponseStream())
					using (var reader = new System.IO.StreamReader(errorStream))
					{
						ErrorHandling.LogError(reader.ReadToEnd());
					}
				}
			}

			return default;
		}
		catch (Exception ex)
		{
			ErrorHandling.LogException(ex);
			return default;
		}
	}

	/// <summary>
	/// Always a POST with a JSON body. It returns true once a success response has been read in
	/// full and false after logging any failure; the reply content is discarded.
	/// </summary>
	private bool ISendTransactionRequest(string path, object data)
	{
		var request = (HttpWebRequest)WebRequest.Create(new Uri(GetServiceUrl() + path));
		request.ContentType = "application/json";
		request.Method = "POST";
		request.Headers["Authorization"] = $"JWT {GenerateWebToken()}";

		try
		{
			// ispod koristi Newtonsoftov JsonConvert
			byte[] bytePostData = Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(data));
			using (var stream = request.GetRequestStream())
			{
				stream.Write(bytePostData, 0, bytePostData.Length);
				stream.Close();
			}

			using (var response = request.GetResponse())
			using (var responseStream = response.GetResponseStream())
			using (var reader = new System.IO.StreamReader(responseStream))
			{
				reader.ReadToEnd();
			}

			return true;
		}
		catch (WebException ex)
		{
			ErrorHandling.LogException(ex);
			using (var responseEx = ex.Response)
			{
				if (responseEx != null)
				{
					using (var errorStream = responseEx.GetResponseStream())
					using (var reader = new System.IO.StreamReader(errorStream))
					{
						ErrorHandling.LogError(reader.ReadToEnd());
					}
				}
			}

			return false;
		}
		catch (Exception ex)
		{
			ErrorHandling.LogException(ex);
			return false;
		}
	}

	/// <summary>The service's address: the setting's where it is given.</summary>
	private static string GetServiceUrl()
	{
		var url = TouchScreenConfig.Addin.LoyaltyProviderUrl;
		// Trailing slashes are trimmed so that joining a path that starts with "/" gives a single
		// slash.
		return string.IsNullOrWhiteSpace(url) ? StringDecoder.Decode(-56741304) : url.TrimEnd('/');
	}

	/// <summary>The card's loyalty program (its member and discounts) from the service; null when the card is not a member's.</summary>
	private LoyaltyInfo GetLoyaltyProgramFromFile(string code)
	{
		// An empty code returns null without a request being made.
		return string.IsNullOrWhiteSpace(code) ? null : this.ISendTransactionRequest<LoyaltyInfo>($"/api/Loyalty/{WebUtility.UrlEncode(code)}", null, "GET");
	}

	/// <summary>The member's coupons that the filter selects, from the service; null when the request fails.</summary>
	private LoyaltyRequest GetCoupon(string userid, PagedQuery filter)
	{
		var request = this.ISendTransactionRequest<LoyaltyRequest>($"/api/Coupons/{WebUtility.UrlEncode(userid)}/Query", filter, "POST");
		if (request != null)
		{
			request.LoyaltyId = userid;
		}

		return request;
	}

	private string GenerateWebToken()
	{
		return GenerateWebToken(this.userName, this.password);
	}

	/// <summary>
	/// Signs an HS256 token with the password's bytes in the platform default encoding as the key.
	/// The payload holds the user name, the issue time and an expiry one minute later, all in Unix
	/// seconds.
	/// </summary>
	private static string GenerateWebToken(string userName, string password)
	{
		var header = new IdentityModel.JwtHeader(new SecurityModel.SigningCredentials(new SecurityModel.SymmetricSecurityKey(Encoding.Default.GetBytes(password)), SecurityModel.SecurityAlgorithms.HmacSha256Signature));
		var startTime = DateTime.UtcNow;
		var expirationTime = startTime.AddMinutes(1);
		var payload = new IdentityModel.JwtPayload
		{
			{ "UserName", userName },
			{ $"iat", new DateTimeOffset(startTime).ToUnixTimeSeconds() },
			{ "exp", new DateTimeOffset(expirationTime).ToUnixTimeSeconds() }
		};

		var token = new IdentityModel.JwtSecurityToken(header, payload);

		return new IdentityModel.JwtSecurityTokenHandler().WriteToken(token);
	}

	/// <summary>
	/// Returns true when a token can be built from the given credentials; the service is not
	/// contacted, and any exception counts as false.
	/// </summary>
	public override bool IsSameAccount(string userName, string password)
	{
		try
		{
			return !string.IsNullOrWhiteSpace(GenerateWebToken(userName, password));
		}
		catch (Exception ex)
		{
			ErrorHandling.LogException(ex);
			return false;
		}
	}
}
