// Stands in for the bank API (ApiHelper.bankUrl): customer check and registration with the app's token, then products, cart, purchase and transfers with the bank's own JWT.
using System.Text.Json.Nodes;

namespace Server
{
    static class BankApi
    {
        class Product
        {
            public int id;
            public string created = Program.Iso(DateTime.UtcNow.Date.AddDays(-10));
            public string title;
            public string detail;
            public string img;
            public string status = "active";
            public string price;
            public int? amount;
            public bool hide;
            public int promo;
            public int franch_id = 1;
            public float vip;
        }

        class Line
        {
            public int Id;
            public int UserId;
            public Product Product;
            public int Quantity;
        }

        static readonly List<Product> Products = new List<Product>
        {
            new Product { id = 1, title = "Notebook", detail = "A squared notebook for sums.", price = "40", vip = 30, amount = 20 },
            new Product { id = 2, title = "Pencil set", detail = "Six coloured pencils.", price = "25", vip = 20, amount = 50 },
            new Product { id = 3, title = "Pocket soroban", detail = "A small 13-rod abacus.", price = "150", vip = 120, amount = 3 },
            new Product { id = 4, title = "Sticker pack", detail = "Stickers with abacus beads.", price = "10", vip = 10, amount = 100, promo = 1 }
        };

        static readonly List<Line> Cart = new List<Line>();
        static int nextLine = 1;

        public static Reply Handle(Req req, string path)
        {
            if (!(path.StartsWith("customers/") || path == "products" || path.StartsWith("cart") || path.StartsWith("transactions/")))
                return null;
            if (path.StartsWith("customers/") && path != "customers/get-profile")
                return Login(req, path);

            var u = State.Auth(req, out var error, "bank");
            if (u == null || u.Customer == null)
                return error ?? Reply.Unauthorized();
            var c = u.Customer;
            var mine = Cart.Where(l => l.UserId == u.Id);

            if (Program.Match(path, "cart/*", out var v) && req.Method == "DELETE")
            {
                Cart.RemoveAll(l => l.UserId == u.Id && l.Id.ToString() == v[0]);
                return Reply.Json(mine.Select(l => new { cart = l.Id.ToString() }).ToList());
            }

            switch (path)
            {
                case "customers/get-profile":
                    return Reply.Json(c);
                case "products":
                    foreach (var p in Products)
                        p.img = req.BaseUrl + $"files/product{p.id}.png";
                    return Reply.Json(Products.Where(p => !p.hide).ToList());
                case "cart" when req.Method == "GET":
                    return Reply.Json(mine.Select(l => new { product = l.Product, id = l.Id, quantity = l.Quantity, price = int.Parse(l.Product.price), vip = (int)l.Product.vip }).ToList());
                case "cart" when req.Method == "POST":
                {
                    var product = Products.FirstOrDefault(p => p.id == req.Int("productId"));
                    if (product == null)
                        return Reply.Nest("Product not found", 404);
                    var line = mine.FirstOrDefault(l => l.Product == product);
                    var quantity = (line?.Quantity ?? 0) + Math.Max(1, req.Int("quantity", 1));
                    if (quantity > product.amount)
                        return Reply.Json(new { statusCode = 400, message = "ERROR: quantity to much", error = "Bad Request" });
                    if (line == null)
                        Cart.Add(line = new Line { Id = nextLine++, UserId = u.Id, Product = product });
                    line.Quantity = quantity;
                    return Reply.Json(new[] { new { cart = line.Id.ToString() } });
                }
                case "cart" when req.Method == "PUT":
                {
                    var line = mine.FirstOrDefault(l => l.Id == req.Int("id"));
                    if (line == null)
                        return Reply.Json(new { statusCode = 404, message = "Cart item not found", error = "Not Found" });
                    if (req.Int("quantity") > line.Product.amount)
                        return Reply.Json(new { statusCode = 400, message = "ERROR: quantity to much", error = "Bad Request" });
                    if (req.Int("quantity") <= 0)
                        Cart.Remove(line);
                    else
                        line.Quantity = req.Int("quantity");
                    return Reply.Json(new[] { new { cart = line.Id.ToString() } });
                }
                case "cart/confirm":
                    return Confirm(req, u, c);
                case "transactions/transfer-to-card":
                {
                    var amount = req.Int("amount");
                    var to = State.Users.Values.Select(x => x.Customer).FirstOrDefault(x => x != null && x.acc == req.Arg("cardNumber")?.Replace(" ", ""));
                    if (to == null || to == c)
                        return Reply.Json(new { statusCode = 400, message = "Card number does not exist", error = "Bad Request" });
                    if (amount <= 0 || amount > c.balance)
                        return Reply.Json(new { statusCode = 400, message = "balance is not correct", error = "Bad Request" });
                    c.balance -= amount;
                    to.balance += amount;
                    Console.WriteLine($"bank: {c.acc} -> {to.acc}: {amount} ({req.Arg("note")})");
                    return Reply.Json(1);
                }
                case "transactions/charge":
                    if (req.Int("amount") <= 0)
                        return Reply.Json(new { statusCode = 400, message = "amount is not correct", error = "Bad Request" });
                    c.balance += req.Int("amount");
                    return Reply.Json(new { status = true });
                case "transactions/cash":
                    if (req.Int("amount") <= 0 || req.Int("amount") > c.balance)
                        return Reply.Json(new { statusCode = 400, message = "balance is not correct", error = "Bad Request" });
                    c.balance -= req.Int("amount");
                    return Reply.Json(new { status = true });
            }

            return null;
        }

        /// <summary>check-exist and registration take the app's own token and hand out the bank JWT.</summary>
        static Reply Login(Req req, string path)
        {
            var u = State.Auth(req, out var error);
            if (u == null)
                return error;
            if (path == "customers/registration" && u.Customer == null)
                u.Customer = State.NewCustomer(u, 100);
            else if (path != "customers/check-exist" && path != "customers/registration")
                return null;
            return Reply.Json(u.Customer == null
                ? new { customer = (Customer)null, jwt = (string)null }
                : new { customer = u.Customer, jwt = State.Jwt(u.Id, "bank", 86400) });
        }

        /// <summary>
        /// Business errors come back with status 200 and a statusCode in the body, which is how the
        /// app's ApiResponse and ArrayResponse tell them apart and show their message.
        /// </summary>
        static Reply Confirm(Req req, User u, Customer c)
        {
            var ids = ((req.Json as JsonObject)?["cart_id_array"] as JsonArray)?.Select(n => (int)n).ToHashSet() ?? new HashSet<int>();
            var lines = Cart.Where(l => l.UserId == u.Id && ids.Contains(l.Id)).ToList();
            if (lines.Count == 0)
                return Reply.Json(new { statusCode = 400, message = "cart is empty", error = "Bad Request" });
            if (lines.Any(l => l.Quantity > l.Product.amount))
                return Reply.Json(new { statusCode = 400, message = "ERROR: quantity to much", error = "Bad Request" });
            var total = lines.Sum(l => (c.isvip == true && l.Product.vip > 0 ? l.Product.vip : float.Parse(l.Product.price)) * l.Quantity);
            if (total > c.balance)
                return Reply.Json(new { statusCode = 400, message = "balance is not correct", error = "Bad Request" });
            c.balance -= total;
            foreach (var l in lines)
            {
                l.Product.amount -= l.Quantity;
                Cart.Remove(l);
            }

            Console.WriteLine($"bank: {c.acc} bought {string.Join(", ", lines.Select(l => l.Quantity + " x " + l.Product.title))} for {total}");
            return Reply.Json(lines.Select(l => new { cart_pay = l.Id.ToString() }).ToList());
        }
    }
}
