// Done, Undo, LogBook and Show more, with the counter rules and the error path they rest on.
using System.Linq;
using Xunit;

namespace Prepare_v2.Tests
{
    /// <summary>
    /// The toolbar numbers are fixed at 1 Settings, 2 Undo and 3 LogBook. A tap given with text
    /// goes to the first numbered line containing that text, so "[Done]" means the first card's
    /// Done.
    /// </summary>
    public class DoneTests
    {
        [Fact]
        public void KitchenDoneDeliversTheCard()
        {
            using var run = new AppRun();
            run.Do("tap", "[Done]");
            // At kitchen post 6, Done removes the whole card, so the count drops from 4 to 3.
            run.Wait("== Tickets: 3 ==");
            Assert.DoesNotContain("\"2 x Burger\"", run.Screen);
            run.Wait(_ => run.Vm.Tickets[0].OrderTicketItems[0].TotalQuantity == 2);
            // Post 7 sees post 6's work as OtherTicketPosts: Burger 1001 is done there, while item
            // 1004 is still open.
            Assert.True((bool)run.Item(7, 1001)["OtherTicketPosts"][0]["Done"]);
            Assert.False((bool)run.Item(7, 1004)["OtherTicketPosts"][0]["Done"]);
        }

        [Fact]
        public void CounterDoneDeliversTheSelectedItems()
        {
            using var run = new AppRun("7");
            run.Do("tap", "\"2 x Burger\"");
            Assert.True(run.Vm.Tickets[0].OrderTicketItems[0].Selected);
            // With Burger selected at counter post 7, Done marks only that item. The card stays,
            // the Burger is struck through with ~ marks, and Fries 1002 remains open.
            run.Do("tap", "[Done]");
            run.Wait("\"~2 x Burger~\"");
            Assert.Contains("\"2 x Fries\"", run.Screen);
            Assert.Equal(3, run.Vm.Tickets.Count);
            Assert.True((bool)run.Item(7, 1001)["TicketPost"]["Done"]);
            Assert.False((bool)run.Item(7, 1002)["TicketPost"]["Done"]);
        }

        [Fact]
        public void UndoBringsTheLastDoneCardBack()
        {
            using var run = new AppRun();
            run.Do("tap", "[Done]");
            run.Wait("== Tickets: 3 ==");
            // Undo puts the done card back first and clears its done flag on the server. Both
            // cards' first-item totals then return to 3 and 4.
            run.Do("tap 2");
            run.Wait("== Tickets: 4 ==");
            Assert.Equal(1001, run.Vm.Tickets[0].FirstOrderTicketItem.Ticket_item_id);
            Assert.False((bool)run.Item(6, 1001)["TicketPost"]["Done"]);
            run.Wait(_ => run.Vm.Tickets[0].OrderTicketItems[0].TotalQuantity == 3 && run.Vm.Tickets[1].OrderTicketItems[0].TotalQuantity == 4);
        }

        [Fact]
        public void LogBookShowsDoneCardsAndUndoneSendsThemBack()
        {
            using var run = new AppRun();
            run.Do("tap", "[Done]");
            run.Wait("== Tickets: 3 ==");
            // LogBook shows only the one done card. It has a gray header, and Undo is disabled
            // while it is open.
            run.Do("tap 3");
            run.Wait("== Tickets: 1 ==");
            Assert.Contains("<Undo (disabled)>", run.Screen);
            Assert.Contains("frame Gray", run.Screen);
            // Undone removes the card from the log book and makes post 6 list item 1001 again;
            // tapping LogBook once more returns to the four live cards.
            run.Do("tap", "[Undone]");
            run.Wait("== Tickets: 0 ==");
            Assert.NotNull(run.Item(6, 1001));
            run.Do("tap 3");
            run.Wait("== Tickets: 4 ==");
            Assert.Contains("[Done]", run.Screen);
            Assert.Equal(1001, run.Vm.Tickets[0].FirstOrderTicketItem.Ticket_item_id);
        }

        [Fact]
        public void ShowMoreDialogListsItemsAndItsDoneFinishesTheCard()
        {
            // At 900 by 280 there is exactly one [Show more], and it is on the third card; index 0
            // of the split is the text before the first card.
            using var run = new AppRun(size: "900 280");
            Assert.Single(run.Screen.Split("[Show more]").Skip(1));
            Assert.Contains("[Show more]", run.Screen.Split("card:")[3]);
            run.Do("tap", "[Show more]");
            run.Wait("[Close]");
            // The dialog is taken as the text after the last "#13", which is the dialog's own
            // heading.
            var dialog = run.Screen.Split("\"#13\"").Last();
            Assert.Contains("\"1 x Burger\"", dialog);
            Assert.Contains("\"1 x Onion rings\"", dialog);
            // last: true picks the dialog's Done rather than a card's.
            run.Do("tap", "[Done]", last: true);
            run.Wait("== Tickets: 3 ==");
            Assert.DoesNotContain(run.Vm.Tickets, t => t.OrderTicket.AA == 13);
        }

        [Fact]
        public void CounterDoneWithoutSelectionDeliversEveryOpenItem()
        {
            // With nothing selected, Done delivers all open items at post 7, so the card leaves
            // and item 1003 is no longer listed.
            using var run = new AppRun("7");
            run.Do("tap", "[Done]");
            run.Wait("== Tickets: 2 ==");
            Assert.Null(run.Item(7, 1003));
        }

        [Theory]
        [InlineData("no", 3)]
        [InlineData("yes", 2)]
        public void DeliverDoneAsksBeforeDeliveringItemsWaitingElsewhere(string answer, int cards)
        {
            // With DeliveryDone on, Done at the counter first asks about items still open at
            // another post. "no" keeps 3 cards and item 1001; "yes" leaves 2 cards and drops it.
            using var run = new AppRun("7", deliveryDone: "True");
            run.Do("tap", "[Done]");
            run.Wait("ALERT Prepare: Some items are still being prepared at another post. Deliver them anyway?  [Yes] [No]");
            run.Do(answer);
            run.Wait(s => !s.Contains("ALERT") && !run.Vm.IsBusy && s.Contains($"== Tickets: {cards} =="));
            Assert.Equal(answer == "no", run.Item(7, 1001) != null);
        }

        [Fact]
        public void DoneThatTheServerRefusesStopsTheTimerAndOpensSettings()
        {
            // With the server stopped, Done fails. After the alert, settings open, the timer stays
            // off and all 4 cards remain.
            using var run = new AppRun();
            run.StopServer();
            run.Do("tap", "[Done]");
            run.Wait("ALERT Prepare: No connection to the server");
            run.Do("ok");
            run.Wait("[Save]");
            Assert.False(run.Vm.refreshTimer.Enabled);
            Assert.Equal(4, run.Vm.Tickets.Count);
        }
    }
}
