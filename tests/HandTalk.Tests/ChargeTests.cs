/*
 * Exercises the charge page, where pebbles and characters are bought. A returning user starts the
 * app, passes the intro door and opens the page from the fundage display. Results are checked on
 * the server's user row, the client's currentUser and the popups shown. Billing differs by
 * platform: the desktop test hands the device an item list to tap, while the Android test switches
 * Application.platform and uses AndroidActivity.StorePays to pick a cancelled or a paid store
 * answer, restoring both in finally. The last test follows the Escape key through a page, a
 * screen, a popup and the lobby.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Veltafen.Client.HandTalk.Controllers.Misc;
using Veltafen.Client.HandTalk.DataAccess;
using Veltafen.Client.HandTalk.Devices;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Popups;
using Veltafen.Client.HandTalk.Utils;
using Xunit;
using Charge = Veltafen.Client.HandTalk.Controllers.ChargePage;

namespace HandTalk.Tests
{
    /// <summary>The charge page (pebbles and characters), the devices' billing and the back key.</summary>
    public class ChargeTests : ServerTest
    {
        /// <summary>
        /// A format for a row in a page's list: {0} is the view and {1} the row index. For example,
        /// PebbleView with 1 gives Controller.PebbleView.LsvView.GrdBox.1., to which the member
        /// being called is appended.
        /// </summary>
        const string Rows = "Controller.{0}.LsvView.GrdBox.{1}.";

        /// <summary>A stored user who has seen the help slides and today's notices.</summary>
        void Returning(string userCode)
        {
            // Marks help slides 1 to 3 as seen and every notice in the server's notices table as
            // checked, so no help or notice popup opens on start and catches the first taps.
            Stored(userCode);
            for (int help = 1; help <= 3; help++)
                UserConfig.SaveHelpOpen(help, true);
            foreach (var notice in Server.Tables["notices"])
                UserConfig.SaveCheckNotice(int.Parse(notice["NOTICE_NO"]));
        }

        static Charge.Controller Page
        {
            // The charge controller is fetched from AbstractPage by its kind each time; it is read
            // after the page may have been closed or switched.
            get { return AbstractPage.Get<Charge.Controller>(PageKind.Charge); }
        }

        [Fact]
        public void OnTheDesktopABuyEndsInChargeImpossibleAndAddsNothing()
        {
            Returning("100001");
            var player = Start();
            player.Do("Intro.DoorClicked");

            // The desktop has no store and so no list of its own; the test hands the device one to tap.
            ((DesktopDevice)DeviceMng.Device).ChargeItemList = new List<ChargeInfo> { new ChargeInfo { itemId = "pebble_10", itemPrice = "$0.99",
                itemDisplayName = "10 Pebbles", itemGoogleDesc = "A pouch of 10 pebbles." } };
            player.Do("UserInfoControl.Fundage_Clicked");
            Assert.Contains("LblTitle: 10 Pebbles", player.Show());

            player.Do(string.Format(Rows, "PebbleView", 0) + "ChargeItem.BtnBuy.OnClicked");
            Assert.Contains("A pouch of 10 pebbles.", Object.FindObjectOfType<UsePebble>().LblSubTitle.text);
            player.Do("UsePebble.TBtnOk.OnClicked");
            // The desktop answers the buy with the charge-impossible message, and both the
            // server's PEBBLE and the client's Fundage stay at 500.
            Assert.Equal(StringGetter.Get("message/chargeimpossible"), Object.FindObjectOfType<Confirm>().LblDesc.text);
            Assert.Equal("500", User("100001")["PEBBLE"]);
            Assert.Equal(500UL, GameMng.Instance.currentUser.Fundage);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void OnAndroidTheStoreListsItsItemsACancelAddsNothingAndAPaidOrderIsRefused()
        {
            Returning("100001");
            // The platform is switched before Start so that device set-up takes the Android path.
            // Finally puts back LinuxPlayer and a non-paying store, so that later tests do not
            // inherit either.
            Application.platform = RuntimePlatform.Android;
            try
            {
                var player = Start();
                player.Do("wait 6");

                // The push service's id, the store's list by price, and the licence check, which refuses.
                Assert.StartsWith("APA91b", DeviceMng.Device.GCMRegId);
                // The store's items arrive ordered by price, so row 1 of the pebble list is
                // pebble_30 and row 2, at $6.99, is pebble_100.
                Assert.Equal(new[] { "pebble_10", "pebble_30", "pebble_100" }, DeviceMng.Device.ChargeItemList.Select(i => i.itemId));
                Assert.Contains(StringGetter.GetError(ResultCode.VERSIONX), player.Show());

                // The test steps past the refused check into the intro's own login.
                Object.FindObjectOfType<Intro>().StartCoroutine("login");
                player.Settle();
                Assert.Equal(DeviceMng.Device.GCMRegId, User("100001")["GCM_ID"]);
                player.Do("UserInfoControl.Fundage_Clicked");
                var screen = player.Show();
                Assert.Contains("GrdBox/0/LblTitle: 10 Pebbles", screen);
                Assert.Contains("GrdBox/2/LblBubblePrice: $6.99", screen);

                // The store answers unpaid: no message, nothing ordered or added.
                player.Do(string.Format(Rows, "PebbleView", 1) + "ChargeItem.BtnBuy.OnClicked");
                player.Do("UsePebble.TBtnOk.OnClicked");
                // An unpaid store answer is recorded as CANCEL. It shows no message and sends no
                // order, so the orders table stays empty.
                Assert.Equal(InAppResult.CANCEL, DeviceMng.Device.InAppQueryResult);
                Assert.Null(Object.FindObjectOfType<Confirm>());
                Assert.Empty(Server.Tables["orders"]);

                // Paid: the order goes to the server, whose purchase verification refuses.
                AndroidActivity.StorePays = true;
                player.Do(string.Format(Rows, "PebbleView", 1) + "ChargeItem.BtnBuy.OnClicked");
                player.Do("UsePebble.TBtnOk.OnClicked");
                Assert.Equal(StringGetter.Get("message/chargeerror"), Object.FindObjectOfType<Confirm>().LblDesc.text);
                Assert.Equal("100001", Assert.Single(Server.Tables["orders"])["USER_CODE"]);
                Assert.Equal("500", User("100001")["PEBBLE"]);
                Assert.Equal(500UL, GameMng.Instance.currentUser.Fundage);
                Assert.Empty(Engine.Errors);
            }
            finally
            {
                Application.platform = RuntimePlatform.LinuxPlayer;
                AndroidActivity.StorePays = false;
            }
        }

        [Fact]
        public void CharactersShowPricesAndOwnedOnesAChoiceSwitchesAndABuyPaysAndSwitches()
        {
            Returning("100001");
            var player = Start();
            player.Do("Intro.DoorClicked");
            player.Do("UserInfoControl.Fundage_Clicked");
            player.Do("Controller.TabCharacter.TglTab.value = true");

            // Kim uses character 2, owns 1 and 2; 3 and 4 carry their prices.
            var screen = player.Show();
            // Row 0 (character 1, owned and not in use) shows Select; row 1 (character 2, in use)
            // shows nothing; characters 3 and 4 show prices of 200 and 300.
            Assert.Contains("GrdBox/0/GbjCurrent/LblSelectable: Select", screen);
            Assert.DoesNotContain("GrdBox/1/GbjCurrent", screen);
            Assert.Contains("GrdBox/2/GbjPriceBack/LblPrice: 200", screen);
            Assert.Contains("GrdBox/3/GbjPriceBack/LblPrice: 300", screen);

            player.Do(string.Format(Rows, "CharacterView", 0) + "CharacterItem.Clicked");
            // Switching to an owned character only needs confirming. It changes UC_CHNO and
            // CharacterKind and leaves the 500 pebbles alone.
            player.Do("Confirm.TBtn1.OnClicked");
            Assert.Equal("1", User("100001")["UC_CHNO"]);
            Assert.Equal(1, GameMng.Instance.currentUser.CharacterKind);
            Assert.Equal("500", User("100001")["PEBBLE"]);

            player.Do(string.Format(Rows, "CharacterView", 2) + "CharacterItem.Clicked");
            Assert.Contains("200", Object.FindObjectOfType<UsePebble>().LblSubTitle.text);
            // Buying character 3 takes its 200 pebbles, 500 down to 300, and switches to it in one
            // step. The fundage label follows, and the row loses its price tag.
            player.Do("UsePebble.TBtnOk.OnClicked");
            Assert.Equal("3", User("100001")["UC_CHNO"]);
            Assert.Equal("300", User("100001")["PEBBLE"]);
            screen = player.Show();
            Assert.Contains("UserInfoControl/GbjFundage/LblFundage: 300", screen);
            Assert.DoesNotContain("GrdBox/2/GbjPriceBack", screen);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TooFewPebblesForACharacterLeadToThePebbleTab()
        {
            Returning("100002");
            var player = Start();
            player.Do("Intro.DoorClicked");
            player.Do("UserInfoControl.Fundage_Clicked");
            player.Do("Controller.TabCharacter.TglTab.value = true");

            player.Do(string.Format(Rows, "CharacterView", 1) + "CharacterItem.Clicked");
            // User 100002, with 50 pebbles, gets the lack message straight away instead of a
            // UsePebble popup.
            Assert.Null(Object.FindObjectOfType<UsePebble>());
            Assert.Equal(StringGetter.Get("message/lackpebble"), Object.FindObjectOfType<Confirm>().LblDesc.text);
            // Confirming the lack message switches the page to the pebble tab and view and hides
            // the character view. PEBBLE and UC_CHNO stay as they were.
            player.Do("Confirm.TBtn1.OnClicked");

            Assert.True(Page.TabPebble.IsSelected);
            Assert.True(Page.PebbleView.gameObject.activeInHierarchy);
            Assert.False(Page.CharacterView.gameObject.activeInHierarchy);
            Assert.Equal("50", User("100002")["PEBBLE"]);
            Assert.Equal("1", User("100002")["UC_CHNO"]);
        }

        [Fact]
        public void TheBackKeyClosesThePageLeavesTheScreenWaitsForPopupsAndQuitsInTheLobby()
        {
            Returning("100001");
            var player = Start();
            player.Do("Intro.DoorClicked");
            player.Do("Lobby.ChallengeClicked");
            player.Do("UserInfoControl.Fundage_Clicked");

            // The page closes, and the challenge screen under it, which asks for the key too, asks to leave.
            player.Do("key Escape");
            Assert.False(Page.gameObject.activeSelf);
            Assert.Equal(StringGetter.Get("message/leave"), Object.FindObjectOfType<Confirm>().LblDesc.text);

            // While a popup is open the key does nothing.
            player.Do("key Escape");
            // A second Escape while the confirmation is open adds no further popup: exactly one
            // active Confirm remains.
            Assert.Single(Engine.AllObjects, o => o.activeInHierarchy && o.GetComponent<Confirm>() != null);
            player.Do("Confirm.TBtn1.OnClicked");
            // Confirming the leave returns to the Lobby scene, where a further Escape quits the
            // application.
            Assert.Equal("Lobby", Application.loadedLevelName);

            player.Do("key Escape");
            Assert.True(Engine.HasQuit);
        }
    }
}
