using Api;
using Api.Types.Bank;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelraRa.Tests
{
    public class BankTests
    {
        [Fact]
        public void J21_StudentBecomesACustomerShopsTransfersChargesAndCashes()
        {
            using var backend = new Backend();

            var output = App.Run(backend, VillageTests.Student + @"call AtmLoader OnClick
wait 2
call BankUIManager OnLogin
wait 2
call BankMenuPage ShowShop
wait 2
call ProductRow(Clone) AddToCart
wait 1
call ProductRow(Clone) ChangeCart 1
call BankUIManager ShowCart
wait 2
call CartPage OnConfirm
call UIConfirmPanel OnYes
wait 3
call BankMenuPage ShowShop
wait 2
call ProductRow(Clone) AddToCart
wait 1
call BankUIManager ShowCart
wait 2
call CartRow(Clone) DeleteFromCart
wait 2
call BankMenuPage ShowCharge
call BankUIManager SetButtonValue Number 5
call BankUIManager SetButtonValue Number 0
call ChargePage Charge
wait 2
call BankMenuPage ShowTransactions
set TransactionAccPage.inputField.text 4000 0000 0000 9001
call BankUIManager SetButtonValue Entry
set TransactionAmountPage.inputField.text 30
call BankUIManager SetButtonValue Entry
set TransactionNotePage.inputField.text thanks
call TransactionNotePage Transfer
wait 2
call BankMenuPage ShowCash
set CashPage.inputField.text 1000
call CashPage Cash
set CashPage.inputField.text 20
call CashPage Cash
wait 2
print BankUIManager.balanceText.text
print BankUIManager.cartIndicator.activeSelf");

            Assert.Contains("customers/registration -> 200", backend.Log);
            Assert.Contains("{\"id\":1,\"productId\":1,\"quantity\":2}", output);
            Assert.Contains("bought 2 x Notebook for 80", backend.Log);
            Assert.Matches(@"DELETE \S*/cart/2 -> 200", backend.Log);
            Assert.Contains("-> 4000000000009001: 30 (thanks)", backend.Log);
            Assert.Contains("{\"amount\":50}", output);
            Assert.DoesNotContain("{\"amount\":1000}", output);
            Assert.Contains("BankUIManager.balanceText.text = 20 SBK", output);
            Assert.Contains("BankUIManager.cartIndicator.activeSelf = False", output);
        }

        [Theory]
        [InlineData("{\"status\":true}", null)]
        [InlineData("{\"statusCode\":200,\"status\":true}", null)]
        [InlineData("{\"statusCode\":400,\"message\":\"balance is not correct\"}", 400)]
        public void ABankReplyIsItsResultUnlessItCarriesAnErrorCode(string reply, int? code)
        {
            var response = new ApiResponse<Status>(JToken.Parse(reply));

            Assert.Equal(code, response.error?.statusCode);
            Assert.Equal(code == null, response.result?.status == true);
        }

        [Fact]
        public void ACartReplyIsAListOnSuccessAndAnErrorOtherwise()
        {
            var ok = new ArrayResponse<Cart>(JToken.Parse("[{\"cart\":\"7\"}]"));
            var failed = new ArrayResponse<Cart>(JToken.Parse("{\"statusCode\":400,\"message\":\"ERROR: quantity to much\"}"));

            Assert.Equal("7", ok.result[0].cart);
            Assert.Null(ok.error);
            Assert.Null(failed.result);
            Assert.Equal("ERROR: quantity to much", failed.error.message);
        }

        [Theory]
        [InlineData(true, 30, 30)]
        [InlineData(false, 30, 40)]
        [InlineData(true, 0, 40)]
        public void AVipCustomerPaysTheVipPriceWhereThereIsOne(bool vip, int vipPrice, float paid)
        {
            BankApi.CurrentCustomer = new Customer { isvip = vip };

            Assert.Equal(paid, new CartProduct { price = 40, vip = vipPrice }.GetPrice());
        }
    }
}
