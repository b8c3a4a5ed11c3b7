// Start, cards and refresh, with the rules they rest on.
using System;
using System.Linq;
using Prepare_v2.Model;
using Xamarin.Forms;
using Xunit;

namespace Prepare_v2.Tests
{
    public class StartTests
    {
        /// <summary>
        /// This is a JSON prefix for ticket AA 20; each test appends its item objects and the
        /// closing "]}".
        /// </summary>
        const string NewTicket = "{\"AA\":20,\"Table_name\":\"Table 9\",\"Shift_name\":\"Lunch\",\"Kitchen_type_minutes\":15,\"Items\":[";

        [Fact]
        public void StartLoadsThePostsTickets()
        {
            using var run = new AppRun();
            Assert.Contains("== Tickets: 4 ==", run.Screen);
            // The toolbar numbers these three buttons 1 to 3, and other tests tap them by number.
            Assert.Contains("1) <Settings>  2) <Undo>  3) <LogBook>", run.Screen);
            Assert.True(run.Vm.refreshTimer.Enabled);
        }

        [Fact]
        public void CardShowsTicketAndItems()
        {
            using var run = new AppRun();
            var screen = run.Screen;
            // Index 1 of the split is the first card's text. The struck-through items checked
            // below sit elsewhere on the screen, and one shows its color in parentheses.
            var card = screen.Split("card:")[1];
            foreach (var text in new[] { "frame Green", "\"Table 4\"", "\"Lunch\"", "\"#12\"", "\"3\"", "\"Allergy: nuts\"",
                "\"2 x Burger\"", "\"+3\"", "\"No onion, Extra cheese\"", "\"Medium\"" })
            {
                Assert.Contains(text, card);
            }
            Assert.Contains("\"~1 x Onion rings~\" (#E53935)", screen);
            Assert.Contains("\"~1 x Fries~\"", screen);
        }

        [Fact]
        public void RefreshAddsNewTicketsAndUpdatesItems()
        {
            // A 1-second refresh lets posted tickets appear quickly.
            using var run = new AppRun(refresh: "1");
            var onMainThread = true;
            // The &= makes one collection change off the Forms loop turn the flag false for good.
            run.Vm.Tickets.CollectionChanged += (s, e) => onMainThread &= Host.Forms.OnLoop;
            run.PostTicket(NewTicket + "{\"Ticket_items_size_id\":11,\"Ticket_items_size_id_foreign\":1,\"Name\":\"Burger\",\"Quantity\":1,\"Posts\":[6,7]}]}");
            run.Wait("== Tickets: 5 ==");
            Assert.True(onMainThread);
            Assert.Equal(20, run.Vm.Tickets.Last().OrderTicket.AA);
            var fries = run.Vm.Tickets[0].OrderTicketItems[1];
            // A post to the existing Ticket_id 101 for item 1002 updates the Fries in place. The
            // same object now reads 5, and no new card appears.
            run.PostTicket("{\"Ticket_id\":101,\"Items\":[{\"Ticket_item_id\":1002,\"Quantity\":5}]}");
            run.Wait("\"5 x Fries\"");
            Assert.Equal(5, run.Vm.Tickets.Count);
            Assert.Equal(5m, fries.Quantity);
        }

        [Theory]
        [InlineData(0, true, true)]
        [InlineData(1, false, true)]
        [InlineData(2, true, false)]
        public void ShowShiftTableSetting(int showItems, bool table, bool shift)
        {
            // ShowItems 0 shows both table and shift, 1 hides the table, and 2 hides the shift.
            using var run = new AppRun(showItems: showItems);
            Assert.Equal(table, run.Screen.Contains("\"Table 4\""));
            Assert.Equal(shift, run.Screen.Contains("\"Lunch\""));
        }

        [Theory]
        [InlineData(3, false, "Green")]
        [InlineData(15, false, "Red")]
        [InlineData(20, true, "Gray")]
        public void HeaderColor(int minutesAgo, bool done, string color)
        {
            // With 15 kitchen minutes, a start 3 minutes ago gives Green and 15 gives Red. A card
            // whose items are all done or canceled gives Gray even at 20 minutes.
            var ticket = new KDSTicket { OrderTicket = new OrderTicket { Start_time = DateTime.Now.AddMinutes(-minutesAgo), Kitchen_type_minutes = 15 } };
            ticket.OrderTicketItems.Add(new OrderTicketItem { TicketPost = new TicketPost { Done = done } });
            ticket.OrderTicketItems.Add(new OrderTicketItem { TicketPost = new TicketPost { Canceled = true } });
            // GetField reads the static Color field of that name, for example Color.Red.
            Assert.Equal(typeof(Color).GetField(color).GetValue(null), ticket.GetHeaderColor);
        }

        [Fact]
        public void RefreshTotalsBySizeIds()
        {
            using var run = new AppRun(refresh: "1");
            // Burger XL shares size id 11 with Burger but has foreign id 9.
            run.PostTicket(NewTicket + "{\"Ticket_items_size_id\":11,\"Ticket_items_size_id_foreign\":1,\"Name\":\"Burger\",\"Quantity\":1,\"Posts\":[6]},"
                + "{\"Ticket_items_size_id\":11,\"Ticket_items_size_id_foreign\":9,\"Name\":\"Burger XL\",\"Quantity\":5,\"Posts\":[6]}]}");
            OrderTicketItem Find(string name) => run.Vm.Tickets.SelectMany(t => t.OrderTicketItems).First(i => i.Name == name);
            // The XL total stays at its own 5 while Burger's is 4, so a shared
            // Ticket_items_size_id alone does not pool them. The done Onion rings and ticket 14's
            // second item total 0.
            run.Wait(_ => run.Vm.Tickets.Count == 5 && Find("Burger XL").TotalQuantity == 5);
            Assert.Equal(4m, Find("Burger").TotalQuantity);
            Assert.Equal(0m, Find("Onion rings").TotalQuantity);
            Assert.Equal(0m, run.Vm.Tickets.First(t => t.OrderTicket.AA == 14).OrderTicketItems[1].TotalQuantity);
        }

        [Theory]
        [InlineData("6", 5, 1)]
        [InlineData("7", 3, 4)]
        public void RefreshMergesANewRoundByPostType(string code, int cards, int itemsOnTeaCard)
        {
            using var run = new AppRun(code, refresh: "1");
            // A new round for ticket 102 adds Tea for posts 6 and 7. Kitchen post 6 shows it as a
            // fifth card #13 holding only Tea. Counter post 7 merges it into its existing #13
            // card, which then has 4 items among 3 cards.
            run.PostTicket("{\"Ticket_id\":102,\"Items\":[{\"Ticket_items_size_id\":71,\"Ticket_items_size_id_foreign\":7,\"Name\":\"Tea\",\"Quantity\":1,\"Posts\":[6,7]}]}");
            run.Wait("\"1 x Tea\"");
            Assert.Equal(cards, run.Vm.Tickets.Count);
            var card = run.Vm.Tickets.Single(t => t.OrderTicketItems.Any(i => i.Name == "Tea"));
            Assert.Equal((13, itemsOnTeaCard), (card.OrderTicket.AA, card.OrderTicketItems.Count));
        }
    }
}
