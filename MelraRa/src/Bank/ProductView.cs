/*
 * Detail page showing a single product in its own ProductUI. Init copies the source widget's mode,
 * adds DetailView, and loads either the product or the cart row. The stored mode picks the page
 * that back navigation returns to.
 */
using System.Collections.Generic;
using Api.Types.Bank;
using MelraRa.Helpers;

namespace Bank
{
	internal class ProductView : UIPage
	{
		private ProductMode _mode;
		private List<Cart> _result;

		public ProductUI productUI;
		public CartProductUI cartProductUI;

		public override UIPage GetPreviousPage()
		{
			// Only an exact StoreView returns to the shop; every other value, including combined
			// flags, returns to the cart.
			return _mode == ProductMode.StoreView
				? BankUIManager.I.GetPage<BankShopPage>()
				: (UIPage)BankUIManager.I.GetPage<CartPage>();
		}

		internal void Init(ProductUI product, List<Cart> result)
		{
			_mode = product.mode;
			_result = result;

			productUI.mode = product.mode | ProductMode.DetailView;
			productUI.Set(product._product);
		}

		internal void Init(CartProductUI product, List<Cart> result)
		{
			_mode = product.productUi.mode;
			_result = result;

			productUI.mode = product.productUi.mode | ProductMode.DetailView;
			// A non-None mode is passed, so the CartView-forcing branch in Set is skipped and the
			// mode set just above is kept.
			productUI.Set(product.productUi._cartProduct, productUI.mode);
		}
	}
}
