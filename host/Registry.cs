// The engine's part that a Unity project keeps in its scenes and prefabs: which root classes each scene
// name holds, which components sit beside each other, and what a scene links. Nothing here is game logic.
using UnityEngine;
using Veltafen.Client.HandTalk.Boards;
using Veltafen.Client.HandTalk.Controllers.Misc;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Popups;
using Veltafen.Client.HandTalk.UIs;
using Challenge = Veltafen.Client.HandTalk.Controllers.ChallengeMode;
using Charge = Veltafen.Client.HandTalk.Controllers.ChargePage;
using GameView = Veltafen.Client.HandTalk.Controllers.GameView;
using Local = Veltafen.Client.HandTalk.Controllers.LocalMode;
using My = Veltafen.Client.HandTalk.Controllers.MyPage;
using Setting = Veltafen.Client.HandTalk.Controllers.SettingPage;
using Study = Veltafen.Client.HandTalk.Controllers.StudyMode;

namespace HandTalk.Host
{
    public static class Registry
    {
        /// <summary>The layer of the objects that the UI camera sees.</summary>
        public const int UILayer = 5;

        public static void Register()
        {
            // The first scene.
            Engine.RegisterScene("Main", typeof(GameMng), typeof(SceneMng), typeof(JobMng), typeof(DeviceMng), typeof(Bootstrap));

            // SceneMng's scenes (FightMode has no code and is never loaded).
            Engine.RegisterScene("Join2", typeof(Join2));
            Engine.RegisterScene("Lobby", typeof(Lobby), typeof(UserInfoControl));
            Engine.RegisterScene("ChallengeMode", typeof(Challenge.Controller), typeof(Challenge.Shortcut), typeof(UserInfoControl));
            Engine.RegisterScene("StudyMode", typeof(Study.Controller), typeof(Study.Shortcut), typeof(UserInfoControl));
            Engine.RegisterScene("LocalMode", typeof(Local.Controller), typeof(Local.Shortcut));
            Engine.RegisterScene("GameView", typeof(GameView.Controller), typeof(GameView.Shortcut), typeof(Mother),
                typeof(UserInfoControl), typeof(CameraController), typeof(SignBoard), typeof(GameInfoControl));

            // AbstractPage's pages.
            Engine.RegisterScene("Intro", typeof(Intro));
            Engine.RegisterScene("SettingPage", typeof(Setting.Controller), typeof(Setting.Shortcut));
            Engine.RegisterScene("ChargePage", typeof(Charge.Controller), typeof(Charge.Shortcut));
            Engine.RegisterScene("MyPage", typeof(My.Controller));
            Engine.RegisterScene("RefGame", typeof(RefGame));

            // AbstractPopup's popups.
            foreach (var popup in new[] { typeof(Confirm), typeof(ScrollText), typeof(FullText), typeof(ScrollList), typeof(LevelUp),
                typeof(GameFinish), typeof(ChallengeTimeDetail), typeof(ChallengeLiveDetail), typeof(HelpSlide), typeof(Account),
                typeof(UsePebble), typeof(ScriptDownloader), typeof(StudyScriptDetail), typeof(StudySavedDetail), typeof(ImageNotice),
                typeof(TextCover), typeof(ServiceAgreement) })
                Engine.RegisterScene(popup.Name, popup);

            // Buttons, tabs and check boxes are widgets with a collider.
            Engine.RegisterParts(typeof(TextButton), typeof(UISprite), typeof(BoxCollider));
            Engine.RegisterParts(typeof(TabControl), typeof(UISprite), typeof(BoxCollider));
            Engine.RegisterParts(typeof(CheckBox), typeof(UISprite), typeof(BoxCollider));
            Engine.RegisterParts(typeof(AbstractListItem), typeof(UISprite));
            Engine.RegisterParts(typeof(InputItem), "GbjContent", typeof(UIInput));
            Engine.RegisterChildren(typeof(InputItem), "GbjContent", 1, typeof(UILabel));
            Engine.RegisterParts(typeof(SignBoard), "LblTitle", typeof(TweenPosition), typeof(TweenPosition));
            foreach (var box in new[] { "GbjOrdinalBox", "GbjATextBox", "GbjBTextBox" })
                Engine.RegisterChildren(typeof(BarGraph), box, 4, typeof(UILabel));
            foreach (var box in new[] { "GbjABox", "GbjBBox" })
                Engine.RegisterChildren(typeof(BarGraph), box, 4, typeof(UISprite));
            Engine.RegisterParts(typeof(DrawStatisticsLine), "GbjLineA", typeof(UIWidget));

            // The fight label sits on a button sprite with a collider.
            Engine.RegisterParts(typeof(Lobby), typeof(UISprite), typeof(BoxCollider));

            // Prefabs: list items, chart points, stones and sticks (hint markers are bare objects).
            foreach (var item in new[] { typeof(PostItem), typeof(LocalItem), typeof(RankItem), typeof(ChallengeTimeItem), typeof(ChallengeLiveItem),
                typeof(ContestCategoryItem), typeof(ContestScriptItem), typeof(ContestSavedItem), typeof(ChargeItem), typeof(CharacterItem) })
                Engine.RegisterPrefab("Prefabs/UI/" + item.Name, item);
            Engine.RegisterPrefab<RankItem>("Prefabs/UI/RankItemMine", item => item.gameObject.tag = "Mine");   // the player's own, marked row
            Engine.RegisterPrefab("Prefabs/UI/FavoriteItem", typeof(CheckBox));
            Engine.RegisterPrefab("Prefabs/UI/HelpImageItem", typeof(UI2DSprite));
            Engine.RegisterPrefab("Prefabs/UI/PagerItem", typeof(UISprite));
            Engine.RegisterPrefab("Prefabs/UI/PointLabel", typeof(UILabel));
            foreach (var point in new[] { "PointA", "PointB", "PointC" })
                Engine.RegisterPrefab("Prefabs/UI/" + point, typeof(UISprite));
            Engine.RegisterPrefab<Pebble_3D>("Prefabs/Game/pebble_b", p => p.IsBlack = true);
            Engine.RegisterPrefab<Pebble_3D>("Prefabs/Game/pebble_w", p => p.IsBlack = false);
            Engine.RegisterPrefab<Pebble_2D>("Prefabs/Game/pebble_b_2d", p => p.IsBlack = true);
            Engine.RegisterPrefab<Pebble_2D>("Prefabs/Game/pebble_w_2d", p => p.IsBlack = false);
            Engine.RegisterPrefab("Prefabs/Game/stick", typeof(Stick));

            // The game view shows only the view of the game's kind.
            Engine.RegisterInactive(typeof(GameView.Controller), "CtrlNext", "CtrlTime", "CtrlLive", "CtrlWatchLive", "CtrlContest", "CtrlLocal");
            // The study scene's tab views start hidden; the controller's Start shows the first tab's view.
            Engine.RegisterInactive(typeof(Study.Controller), "CategoryView", "SearchView", "SaveView");

            // Tabs show their own view, one tab of a row at a time; the challenge scene's main and
            // rank rows sit under their own objects.
            Engine.RegisterLink<Challenge.Controller>(c =>
            {
                Tabs(1, c.GbjMain, (c.TabNext, c.NextView), (c.TabTime, c.TimeView), (c.TabLive, c.LiveView));
                Tabs(2, c.GbjRank, (c.TabTotal, c.RankTotalView), (c.TabWeek, c.RankWeekView), (c.TabDay, c.RankDayView));
            });
            Engine.RegisterLink<Study.Controller>(c => Tabs(3, null, (c.TabCategory, c.CategoryView), (c.TabSearch, c.SearchView), (c.TabSave, c.SaveView)));
            Engine.RegisterLink<Local.Controller>(c => Tabs(4, null, (c.TabSave, c.SaveView)));
            Engine.RegisterLink<Setting.Controller>(c => Tabs(5, null, (c.TabOption, c.OptionView), (c.TabPersonal, c.PersonalView)));
            Engine.RegisterLink<Charge.Controller>(c => Tabs(6, null, (c.TabPebble, c.PebbleView), (c.TabCharacter, c.CharacterView)));
            Engine.RegisterLink<My.Controller>(c => Tabs(7, null, (c.TabMyInfo, c.InfoView)));

            // A page's shortcut bar sits under the page and shows and hides with it; a character row's
            // price sits on its price back, its select label on the mark of an owned character.
            Engine.RegisterLink<Charge.Shortcut>(bar => bar.transform.parent = bar.Control.transform);
            Engine.RegisterLink<Setting.Shortcut>(bar => bar.transform.parent = bar.Control.transform);
            Engine.RegisterLink<CharacterItem>(item =>
            {
                item.LblPrice.transform.parent = item.GbjPriceBack.transform;
                item.LblSelectable.transform.parent = item.GbjCurrent.transform;
            });

            // A record's two price labels sit under their price group, which the detail dims for a free record.
            Engine.RegisterLink<StudyScriptDetail>(detail =>
            {
                var group = new GameObject("GbjPrice", typeof(UIWidget));
                group.transform.parent = detail.transform;
                detail.LblPrice.transform.parent = detail.LblPriceSub.transform.parent = group.transform;
            });

            // The challenge scene: the next challenge's start controls sit under its ready-set group and the set-up game's
            // turn and colour under its onset group; its colour choices and each ranking's modes are one toggle group each,
            // all colours on at first; list rows keep their state icons as named children.
            Engine.RegisterLink<Challenge.NextView>(view =>
            {
                foreach (var part in new Component[] { view.LblTurnMessage, view.LblColorMessage, view.SldTurn, view.RdoAll, view.RdoBlack, view.RdoWhite })
                    part.transform.parent = view.GbjReadySet.transform;
                foreach (var part in new GameObject[] { view.LblCurrentTurn.gameObject, view.IconBlackOn, view.IconWhiteOn, view.IconBothOn })
                    part.transform.parent = view.GbjOnset.transform;
                Group(8, view.RdoAll, view.RdoBlack, view.RdoWhite);
                view.RdoAll.Selected = true;
            });
            Engine.RegisterLink<Challenge.RankDayView>(view => Group(9, view.TgbPoint, view.TgbPredict, view.TgbCombo));
            Engine.RegisterLink<Challenge.RankWeekView>(view => Group(10, view.TgbPoint, view.TgbPredict, view.TgbCombo));
            Engine.RegisterLink<Challenge.RankTotalView>(view => Group(11, view.TgbPoint, view.TgbPredict, view.TgbCombo));
            Engine.RegisterInactive(typeof(ChallengeTimeItem), "LblEnterable", "LblConfirm");
            Engine.RegisterInactive(typeof(ChallengeLiveItem), "LblEnterable", "LblConfirm");
            Engine.RegisterLink<ChallengeTimeItem>(item => Children(item.GbjIcons, "game", "finish", "ready"));
            Engine.RegisterLink<ChallengeLiveItem>(item => Children(item.GbjIcons, "game", "finish", "ready"));

            // A board takes taps on its receiver's collider; the reference page's board is the 2D one, under the UI camera.
            // The reference board has no user bar of its own (the game view's stays above it): a board's user bar that the
            // scene does not share with it stays hidden.
            Engine.RegisterParts(typeof(Mother), "BrdReceiver", typeof(BoxCollider));
            Engine.RegisterInactive(typeof(Mother), "CtlUser");
            Engine.RegisterLink<RefGame>(page =>
            {
                page.Board.IsReferenceMode = true;
                page.Board.BrdReceiver.gameObject.layer = UILayer;
            });

            // The help pages' grid sits inside the scroll view and centres it on a page; the view's panel is a page's size.
            Engine.RegisterParts(typeof(HelpSlide), "GrdView", typeof(UICenterOnChild));
            Engine.RegisterLink<HelpSlide>(help =>
            {
                help.GrdView.transform.parent = help.ScrView.transform;
                help.ScrView.panel.width = 720;
                help.ScrView.panel.height = 1280;
            });

            // A list's grid of rows sits inside its scroll view, which measures the rows against its panel.
            Engine.RegisterLink<ListView>(list => list.GrdBox.transform.parent = list.ScvView.transform);

            // Change handlers and tags that the scenes set.
            Engine.RegisterLink<UserInfoControl>(info =>
            {
                info.gameObject.tag = "UserInfo";
                // The user bar's pebbles and experience sit under the groups that an offline screen hides.
                info.LblFundage.transform.parent = info.GbjFundage.transform;
                info.LblExp.transform.parent = info.GbjExp.transform;
            });
            Engine.RegisterLink<TabControl>(tab => tab.TglTab.onChange = tab.Selected);
            Engine.RegisterLink<CheckBox>(box => box.TglBullet.onChange = box.OnChecked);
            Engine.RegisterLink<Slider>(slider => slider.SldUISlider.onChange = slider.SetCurrentStep);
            Engine.RegisterLink<GradeSelector>(grade => grade.PulBox1.onChange = grade.SelectedPrefix);
        }

        static void Group(int group, params CheckBox[] boxes)
        {
            foreach (var box in boxes)
                box.TglBullet.group = group;
        }

        static void Children(GameObject parent, params string[] names)
        {
            foreach (var name in names)
                new GameObject(name).transform.parent = parent.transform;
        }

        static void Tabs(int group, GameObject row, params (TabControl tab, Component view)[] tabs)
        {
            foreach (var (tab, view) in tabs)
            {
                tab.TglTab.group = group;
                tab.GbjContentView = view.gameObject;
                if (row != null)
                {
                    tab.transform.parent = row.transform;
                    view.transform.parent = row.transform;
                }
            }
        }
    }
}
