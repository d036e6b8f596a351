/*
 * Adapts the shared purchase service to Google Play billing for a single product, with subclasses
 * creating the IABClient in InitInternal. Init connects that client, and every public operation
 * re-runs Init when the client is missing or not ready. GetProductInfoAsync caches product info
 * and the raw SKU details, and the purchase and restore paths both depend on those details being
 * loaded first.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using FenbeVel.BaseFormsLibrary.Services;
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.BaseFormsLibrary.Models.Purchase;
using PurchaseState = FenbeVel.BaseFormsLibrary.Models.Purchase.PurchaseState;
using FenbeVel.BaseDroidLibrary.Services.Purchase;
using Android.BillingClient.Api;

namespace FenbeVel.BaseDroidLibrary.Services
{
	public abstract class ADroidPurchaseService : APurchaseService
	{
		protected IABClient client;
		protected SkuDetails skuDetailsInfo;

		/// <summary>
		/// Init dereferences client right after this call, so an implementation must assign it
		/// here.
		/// </summary>
		protected abstract void InitInternal();

		public override async Task Init()
		{
			InitInternal();
			// The bool from ConnectAsync is ignored here, so a failed connection is not reported
			// to the caller.
			await client.ConnectAsync();
		}

		public override void Cleanup() { }
		public override bool IsAuthorizedForPayments() => true;

		public async override Task<InAppBillingProduct> GetProductInfoAsync()
		{
			if (productInfo is null)
			{
				// Also covers a client that was built but whose connection dropped, by rebuilding
				// it through Init.
				if (client?.Client?.IsReady != true)
					await Init();
				skuDetailsInfo = await client.GetProductInfoAsync();
				if (skuDetailsInfo is null)
					productInfo = GetDefaultProduct();
				else
					productInfo = new InAppBillingProduct()
					{
						LocalizedPrice = skuDetailsInfo.Price,
						MicrosPrice = skuDetailsInfo.PriceAmountMicros,
						Name = skuDetailsInfo.Title,
						ProductId = skuDetailsInfo.Sku,
						Description = skuDetailsInfo.Description,
						CurrencyCode = skuDetailsInfo.PriceCurrencyCode
					};
			}

			return productInfo;
		}

		public async override Task<InAppBillingPurchase> PurchaseAsync()
		{
			// The billing flow needs the SKU details object, not just the mapped product info.
			if (skuDetailsInfo is null)
				await GetProductInfoAsync();
			if (client?.Client?.IsReady != true)
				await Init();
			var purchase = await client.PurchaseAsync(skuDetailsInfo);
			// Only completed purchases are acknowledged; Pending or Other purchases are returned
			// as they are, unacknowledged.
			if (purchase != null && purchase.State == PurchaseState.Purchased)
				await client.AcknowledgeNonConsumablePurchase(purchase);

			return purchase;
		}

		public async override Task<IEnumerable<InAppBillingPurchase>> RestoreAsync()
		{
			if (skuDetailsInfo is null)
				await GetProductInfoAsync();
			if (client?.Client?.IsReady != true)
				await Init();
			return await client.RestoreNonConsumables(GetProductId());
		}
	}
}
