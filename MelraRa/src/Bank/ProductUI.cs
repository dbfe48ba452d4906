/*
 * Displays one store or cart product (title, regular and VIP price, picture, stock state) and
 * drives its cart actions. Set(Product) fills the widgets. Set(CartProduct) records the cart row
 * and forces CartView before delegating to it. The ProductMode flags decide which price and
 * buttons appear and which argument the image request gets. Add, delete and quantity changes
 * update CartManager or call BankApi, then ask BankUIManager to refresh the cart, store or detail
 * pages.
 */
using System;
using Api;
using Api.Types.Bank;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using VirtualList;
using WebSocketSharp;

namespace Bank
{
	public class ProductUI : MonoBehaviour, IViewFor<Product>
	{
		public CartProductUI cartProductUI;
		public ProductMode mode;

		public Color defaultButtonColor;
		public Color defaultTextColor;
		public Color disabledButtonColor;
		public Color disabledTextColor;

		public Image image;
		public GameObject amountParent;
		public TMPro.TMP_Text amountText;
		public AspectRatioFitter aspectRatioFitter;
		public TMPro.TMP_Text title;
		public Text description;

		public TMPro.TMP_Text priceText;
		public GameObject priceTextParent;
		
		public TMPro.TMP_Text vipPrice;
		public GameObject vipPriceParent;

		public Button button;
		public Button deleteButton;
		public TMPro.TMP_Text deleteButtonText;

		public Image buttonBg;
		public TMPro.TMP_Text buttonText;

		////////////////////////////////////////////////

		public Product _product;
		public CartProduct _cartProduct;
		public GameObject AddAmount;
		public Button AddButton;
		public TMPro.TMP_Text quantityText;
		/// <summary>
		/// Count last read from CartManager in UpdateCartButton; ChangeCart uses it as the starting
		/// quantity when no better count is found.
		/// </summary>
		private int quantity;

		/// <summary>
		/// Image source applied by the previous Set; a repeated source is not reloaded, so the
		/// sprite already shown stays.
		/// </summary>
		private string _prevImg;

		public void Set(Product value)
		{
			_product = value;
			// A null product is stored, which makes UpdateLang and UpdateCartButton skip product
			// work, but the widgets keep their previous contents.
			if (value == null) 
				return;

			title.text = value.title;
			// A missing amount counts as 0, giving the disabled button colours. UpdateAmount reads
			// _product through UpdateLang, so _product must already be assigned.
			UpdateAmount(value.amount ?? 0);
			if (description != null) 
				description.text = value.detail;

			priceTextParent.SetActive(true);
			priceText.text = $"{value.price ?? "0"} SBK";

			// In cart view a VIP price replaces the regular price; in other views both prices are
			// shown side by side.
			var vip = value.IsVipPrice(mode.HasFlag(ProductMode.CartView));
			if(vip)
			{
				vipPriceParent.SetActive(true);
				vipPrice.text = $"{value.vip} SBK";
				if(mode.HasFlag(ProductMode.CartView))
				{
					priceTextParent.SetActive(false);
				}
			}
			else
			{
				
				vipPriceParent.SetActive(false);
			}

			if (value.Img.IsNullOrEmpty())
				image.sprite = null;
			else if(value.Img != _prevImg)
			{


				if (value.Img.StartsWith("http"))
				{
					// Clears the old picture so it does not stay visible while the download runs.
					image.sprite = null;
					// Captured so a late callback is applied only if this widget still shows a
					// product with the same image source. Otherwise a slow download for an earlier
					// product would overwrite a newer one.
					var requestedImg = value.Img;
					Session.RequestSpriteByUrl(value.Img, mode.HasFlag(ProductMode.DetailView) ? 0 : 100, sprite =>
					{
						if (_product != null && _product.Img == requestedImg)
							SpriteCallback(sprite);
					});
				}
				else if(value.Img.StartsWith("data:image")) 
				{
					image.sprite = ImageHelper.GetSpriteFromBaseUrl(value.Img, mode.HasFlag(ProductMode.DetailView) ? 0 : 100);
					// Aspect comes from the sprite's texture rect; a 200x100 rect gives 2. A
					// source that is neither http nor data:image leaves the sprite unchanged.
					aspectRatioFitter.aspectRatio = image.sprite.textureRect.width / image.sprite.textureRect.height;
				}
			}

			UpdateCartButton();
			_prevImg = value.Img;
		}

		private void SpriteCallback(Sprite sprite)
		{
			if (sprite != null)
			{
				image.sprite = sprite;
				aspectRatioFitter.aspectRatio = image.sprite.textureRect.width / image.sprite.textureRect.height;
			}
		}

		////////////////////////////////////////////////

		internal void Set(CartProduct value, ProductMode mode = ProductMode.None)
		{
			_cartProduct = value;
			
			if (mode == ProductMode.None)
				this.mode = ProductMode.CartView;

			// value itself is dereferenced, so it must not be null; a null inner product is
			// handled by Set(Product).
			Set(value.product);
		}

		////////////////////////////////////////////////

		private void UpdateAmount(int amount)
		{
			UpdateLang();

			if (amountParent != null)
			{
				var isDebug = DevConfig.IsTestMode;
				if (!mode.HasFlag(ProductMode.CartView) && !isDebug) amountParent.SetActive(false);
				else amountParent.SetActive(false);
			}

			// Stock above zero keeps the normal button colours; zero or less greys the button out.
			if (amount > 0)
			{
				buttonBg.color = defaultButtonColor;
				buttonText.color = defaultTextColor;
			}
			else
			{
				buttonBg.color = disabledButtonColor;
				buttonText.color = disabledTextColor;
			}
		}

		public void UpdateLang()
		{
			if (_product == null) return;

			buttonText.text = _product.amount > 0
				? Session.GetLanguageString("ToCartText")
				: Session.GetLanguageString("NotAvailableText");

			deleteButtonText.text = Session.GetLanguageString("DeleteAbacusText");
		}

		public void UpdateCartButton()
		{
			// Cart view shows the delete button and other views show the add button, so exactly
			// one of them is active after these two lines.
			deleteButton.gameObject.SetActive(mode.HasFlag(ProductMode.CartView));
			button.gameObject.SetActive(!deleteButton.gameObject.activeSelf);

			if (AddAmount != null)
			{
				if (_product != null)
				{
					// In cart view the count is for this cart row; elsewhere a null row is passed
					// and the count is looked up by product.
					if (mode.HasFlag(ProductMode.CartView) && _cartProduct != null)
					{
						quantity = CartManager.I.GetCount(_cartProduct, _product);
					}
					else
					{
						quantity = CartManager.I.GetCount(null, _product);
					}
				AddAmount.SetActive(quantity > 0);
				quantityText.text = quantity.ToString();
				}
				else
					AddAmount.SetActive(false);

				// When the quantity controls are visible they take the add button's place; outside
				// cart view the delete button is hidden as well.
				if (AddAmount.activeSelf)
				{
					if (!mode.HasFlag(ProductMode.CartView)) 
						deleteButton.gameObject.SetActive(false);
					button.gameObject.SetActive(false);
				}
			}
		}

		////////////////////////////////////////////////

		public void ShowProduct()
		{
			BankUIManager.I.ShowPage<ProductView>();
			// Store view hands this widget to the detail page; any other mode hands over the
			// linked cartProductUI.
			if (mode.HasFlag(ProductMode.StoreView))
				BankUIManager.I.GetPage<ProductView>().Init(this, null);
			else
				BankUIManager.I.GetPage<ProductView>().Init(cartProductUI, null);
		}

		public void AddToCart()
		{
			BankApi.AddToCart(_product, 1, result => {
				// A null result skips the error branch. On error the store is reloaded, and the
				// cart is refreshed in both cases.
				if(result?.error != null)
				{
					BankUIManager.I.ShowError(result.error);
					BankUIManager.I.StoreUpdate();
				}
				BankUIManager.I.CartUpdate(!mode.HasFlag(ProductMode.CartView));
			});
		}

		internal void DeleteFromCart()
		{
			int id;

			// Outside cart view the id comes from the last cart row holding this product, so the
			// product is expected to be in ProductInCart.
			if (mode.HasFlag(ProductMode.CartView))
			{
				id = _cartProduct.id;
			}
			else
			{
				var row = BankUIManager.I.ProductInCart.FindLast(x => x.product.id == _product.id);
				id = row.id;
			}

			// The local cart changes before the server call, so counts update at once. The
			// callback then closes the detail view and refreshes the cart and store.
			CartManager.I.DeleteFromCart(id);
			BankApi.DeleteFromCart(id, a =>
			{
				BankUIManager.I.HideDetailView();
				BankUIManager.I.CartUpdate(!mode.HasFlag(ProductMode.CartView));
				BankUIManager.I.StoreUpdate();
			});
		}

		public void ChangeCart(int value)
		{
			// Starts from the cached count. Outside cart view a positive CartManager count for the
			// matching row takes precedence.
			var quantity = this.quantity;
			int id;
			if (mode.HasFlag(ProductMode.CartView))
			{
				id = _cartProduct.id;
			}
			else
			{
				var row = BankUIManager.I.ProductInCart.FindLast(x => x.product.id == _product.id);
				id = row.id;
				var count = CartManager.I.GetCount(row, _product);
				if (count > 0) quantity = count;
			}

			// Lowering from 1 removes the row instead of setting it to 0. Quantity 1 with -1 calls
			// DeleteFromCart; quantity 3 with -1 sends EditCart(id, productId, 2).
			if (quantity == 1 && value < 0)
			{
				DeleteFromCart();
				return;
			}

			var num = quantity + value;

			CartManager.I.EditCart(id, _product.id, num);

			if (this.quantity == 1 && value < 0)
			{
				BankUIManager.I.HideDetailView();
			}

			// Refreshes the quantity text and button visibility from CartManager after the edit.
			UpdateCartButton();

			if(!AddButton.interactable)
				BankUIManager.I.StoreUpdate();
		}

		public void Add()
		{
			AddToCart();
		}

		public void Remove()
		{
			DeleteFromCart();
		}
	}
}
