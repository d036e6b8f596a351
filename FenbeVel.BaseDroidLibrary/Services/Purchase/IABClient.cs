/*
 * Wraps the Android BillingClient for one product SKU given at construction. ConnectAsync must run
 * before any other member, because it creates Client and registers this object as the purchase
 * listener. PurchaseAsync launches the billing flow and returns a task that OnPurchasesUpdated
 * completes later, so tcsPurchase is the state shared between them. Native purchases are mapped to
 * InAppBillingPurchase, and failure codes become InAppBillingPurchaseException through
 * ConstructIAPException. RestoreNonConsumables reads the owned purchases of the SKU and
 * acknowledges them.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.BaseFormsLibrary.Models.Purchase;
using PurchaseState = FenbeVel.BaseFormsLibrary.Models.Purchase.PurchaseState;
using Android.BillingClient.Api;
using Xamarin.Essentials;

namespace FenbeVel.BaseDroidLibrary.Services.Purchase
{
	public class IABClient : Java.Lang.Object, IPurchasesUpdatedListener
	{
		/// <summary>
		/// Holds the result of the latest PurchaseAsync call; the listener callback completes
		/// whichever source is current.
		/// </summary>
		private TaskCompletionSource<InAppBillingPurchase> tcsPurchase;
		private readonly string productSku;
		public BillingClient Client { get; private set; }
		/// <summary>
		/// PurchaseTime is milliseconds since this instant; for example, 86,400,000 maps to
		/// 1970-01-02 00:00 UTC.
		/// </summary>
		static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public IABClient(string productSku) => this.productSku = productSku;
		
		/// <summary>
		/// Starts the connection.
		/// </summary>
		public async Task<bool> ConnectAsync()
		{
			// Each call builds a fresh client, and EnablePendingPurchases lets purchases arrive in
			// the Pending state.
			Client = BillingClient.NewBuilder(Platform.CurrentActivity).
				EnablePendingPurchases().SetListener(this).Build();

			var result = await Client.StartConnectionAsync();
			// Reports failure as false instead of throwing.
			return result.ResponseCode == BillingResponseCode.Ok;
		}

		public async Task<SkuDetails> GetProductInfoAsync()
		{
			var sku = new List<string> { productSku };
			
			var @params = SkuDetailsParams.NewBuilder();
			// Queries only the configured SKU, as an in-app product rather than a subscription.
			@params.SetSkusList(sku).SetType(BillingClient.SkuType.Inapp);
			var result = await Client.QuerySkuDetailsAsync(@params.Build());
			BillingResponseCode code = result.Result.ResponseCode;
			// On success the first entry is returned; otherwise the status and count are logged,
			// with the count null when the list is null, and the caller gets null.
			if ((code == BillingResponseCode.Ok) && (result.SkuDetails?.Count > 0)) //if success
				return result.SkuDetails[0];
			LogUtil.LogEvent("FailGetProductInfo", new Dictionary<string, string>
			{
				{ "Status", code.ToString() },
				{ "Count", result.SkuDetails?.Count.ToString() }
			}, true);
			return null;
		}

		/// <summary>
		/// Launches the purchase flow; completes when the billing client reports the purchase update
		/// </summary>
		public Task<InAppBillingPurchase> PurchaseAsync(SkuDetails skuDetails)
		{
			// Replaces any earlier source, so a task from a previous call that has not completed
			// is no longer completed by the callback.
			tcsPurchase = new TaskCompletionSource<InAppBillingPurchase>();
			var flowParams = BillingFlowParams.NewBuilder()
			.SetSkuDetails(skuDetails)
			.Build();
			//This initiates the purchase flow on the current Android Activity
			var result = Client.LaunchBillingFlow(Platform.CurrentActivity, flowParams);
			LogUtil.LogEvent("PurchaseInitiate", new Dictionary<string, string>
			{
				{ "Status", result.ResponseCode.ToString() }
			}, true);
			return tcsPurchase.Task;
		}

		public void OnPurchasesUpdated(BillingResult billingResult, IList<Android.BillingClient.Api.Purchase> purchases)
		{
			// Only an Ok code with a non-null list is treated as success; every other case goes to
			// the exception branch.
			if (billingResult.ResponseCode == BillingResponseCode.Ok && purchases != null)
			{
				List<InAppBillingPurchase> result = new List<InAppBillingPurchase>();
				foreach (var purchase in purchases)
				{
					// Updates can carry purchases for other SKUs, and those are skipped.
					if (purchase.Sku != productSku)
						continue; //this is for a different product, ignore it
					// Any native state other than Purchased or Pending is reported as Other.
					var state = PurchaseState.Other;
					switch (purchase.PurchaseState)
					{
						case Android.BillingClient.Api.PurchaseState.Purchased:
							state = PurchaseState.Purchased;
							break;
						case Android.BillingClient.Api.PurchaseState.Pending:
							state = PurchaseState.Pending;
							break;
					};

					result.Add(new InAppBillingPurchase
					{
						TransactionDateUtc = Epoch.AddMilliseconds(purchase.PurchaseTime),
						Id = purchase.OrderId,
						AutoRenewing = purchase.IsAutoRenewing,
						PurchaseToken = purchase.PurchaseToken,
						State = state,
						IsAcknowledged = purchase.IsAcknowledged,
						ProductId = purchase.Sku,
						Payload = purchase.DeveloperPayload ?? string.Empty
					});
				}
				// If no purchase matched the SKU, the caller receives null instead of an
				// exception.
				if (result.Count == 0)
				{
					tcsPurchase?.TrySetResult(null);
					return;
				}

				// If several purchases match, the newest wins; given times 1000 and 2000 ms, the
				// purchase at 2000 is returned.
				tcsPurchase?.TrySetResult(result.OrderByDescending(p => p.TransactionDateUtc).First());
			}
			else
			{
				tcsPurchase?.TrySetException(ConstructIAPException(billingResult.ResponseCode));
			}
		}

		/// <summary>
		/// Maps a billing code to a PurchaseError category, with the optional prefix plus the code
		/// name as the message; returns null for Ok and for any code not listed.
		/// </summary>
		private InAppBillingPurchaseException ConstructIAPException(BillingResponseCode errorCode, string prefix = null)
		{
			switch (errorCode)
			{
				case BillingResponseCode.ServiceTimeout:
					return new InAppBillingPurchaseException(PurchaseError.General, prefix + nameof(BillingResponseCode.ServiceTimeout));
				case BillingResponseCode.FeatureNotSupported:
					return new InAppBillingPurchaseException(PurchaseError.General, prefix + nameof(BillingResponseCode.FeatureNotSupported));
				case BillingResponseCode.ServiceDisconnected:
					return new InAppBillingPurchaseException(PurchaseError.General, prefix + nameof(BillingResponseCode.ServiceDisconnected));
				case BillingResponseCode.Ok:
					break;
				case BillingResponseCode.UserCanceled:
					// Uses a literal message rather than nameof, so the text differs from the enum
					// name UserCanceled.
					return new InAppBillingPurchaseException(PurchaseError.UserCancelled, prefix + "UserCancelled");
				case BillingResponseCode.ServiceUnavailable:
					return new InAppBillingPurchaseException(PurchaseError.General, prefix + nameof(BillingResponseCode.ServiceUnavailable));
				case BillingResponseCode.BillingUnavailable:
					return new InAppBillingPurchaseException(PurchaseError.Billing, prefix + nameof(BillingResponseCode.BillingUnavailable));
				case BillingResponseCode.ItemUnavailable:
					return new InAppBillingPurchaseException(PurchaseError.ItemUnavailable, prefix + nameof(BillingResponseCode.ItemUnavailable));
				case BillingResponseCode.DeveloperError:
					return new InAppBillingPurchaseException(PurchaseError.Developer, prefix + nameof(BillingResponseCode.DeveloperError));
				case BillingResponseCode.Error:
					return new InAppBillingPurchaseException(PurchaseError.General, prefix + nameof(BillingResponseCode.Error));
				case BillingResponseCode.ItemAlreadyOwned:
					return new InAppBillingPurchaseException(PurchaseError.AlreadyOwned, prefix + nameof(BillingResponseCode.ItemAlreadyOwned));
				case BillingResponseCode.ItemNotOwned:
					return new InAppBillingPurchaseException(PurchaseError.NotOwned, prefix + nameof(BillingResponseCode.ItemNotOwned));
			}
			return null;
		}

		public async Task AcknowledgeNonConsumablePurchase(InAppBillingPurchase purchase)
		{
			// Acknowledging is skipped when Play already reports the purchase as acknowledged.
			if (purchase.IsAcknowledged)
				return;

			var @params = AcknowledgePurchaseParams.NewBuilder().SetPurchaseToken(purchase.PurchaseToken).Build();
			var result = await Client.AcknowledgePurchaseAsync(@params);
			// A failed acknowledge is thrown with the "Acknowledge Error: " prefix in its message.
			if (result.ResponseCode != BillingResponseCode.Ok)
				throw ConstructIAPException(result.ResponseCode, "Acknowledge Error: ");
		}

		public async Task<IEnumerable<InAppBillingPurchase>> RestoreNonConsumables(string productId)
		{
			var result = new List<InAppBillingPurchase>();
			var seen = new HashSet<string>();
			// Synchronous query for in-app purchases; its response code is an int, hence the cast
			// in the check below.
			var queryResult = Client.QueryPurchases(BillingClient.SkuType.Inapp);
			if (queryResult.ResponseCode == (int)BillingResponseCode.Ok && queryResult.PurchasesList != null)
			{
				// Keeps only completed purchases of the requested product; pending ones are not
				// restored.
				foreach (var p in queryResult.PurchasesList.Where(p => p.Sku == productId && p.PurchaseState == Android.BillingClient.Api.PurchaseState.Purchased))
				{
					// The same OrderId is added once, so repeated entries do not produce duplicate
					// results.
					if (seen.Contains(p.OrderId))
						continue;
					result.Add(new InAppBillingPurchase
					{
						TransactionDateUtc = Epoch.AddMilliseconds(p.PurchaseTime),
						Id = p.OrderId,
						AutoRenewing = p.IsAutoRenewing,
						PurchaseToken = p.PurchaseToken,
						State = PurchaseState.Purchased,
						IsAcknowledged = p.IsAcknowledged,
						ProductId = p.Sku,
						Payload = p.DeveloperPayload ?? string.Empty
					});
					seen.Add(p.OrderId);
				}
			}
			// Acknowledged one at a time; the first failure throws, skipping the remaining
			// purchases and the return.
			foreach (var p in result)
				await AcknowledgeNonConsumablePurchase(p);
			return result;
		}
	}
}
