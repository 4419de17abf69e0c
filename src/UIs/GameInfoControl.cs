/*
 * Fills a match information panel with captured counts, pebble highlight colours, player names and
 * grades, and turn and score readouts. SetTurnType and SetScoreType choose layout numbers that
 * decide which child groups are active. Those numbers also decide which labels the later turn,
 * info and score calls write to, so the two setters must run first. With the default value of 0,
 * the later calls change nothing.
 */
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Utils;
using UnityEngine;

namespace Veltafen.Client.HandTalk.UIs
{
    public class GameInfoControl : MonoBehaviour
    {
        public UILabel LblTakenOfBU;
        public UILabel LblTakenOfWU;
        public UILabel LblBlackName;
        public UILabel LblWhiteName;
        public UILabel LblBlackGrade;
        public UILabel LblWhiteGrade;
        public UISprite SprWhitePebble;
        public UISprite SprBlackPebble;

        public GameObject GbjTurnUI1;
        public UILabel LblTurn;

        public GameObject GbjTurnUI2;
        public UILabel LblTurn2;
        public UILabel LblInfo;

        public GameObject GbjScoreUI1;
        public UILabel LblTotalPoint;
        public UILabel LblTurnPoint;
        public UILabel LblRate;
        public UILabel LblRank;
        public UILabel LblVote;

        public GameObject GbjScoreUI2;
        public UILabel LblRate2;
        public UILabel LblRank2;
        public UILabel LblVote2;

        //정해진 유형외 확장중.임시
        public GameObject GbjScoreUI3;

        private int _typeTurn;
        private int _typeScore;

        private Color pebbleColor1 = new Color(1, 1, 1);
        private Color pebbleColor2 = new Color(1, 0.815f, 0.8f);

        public void SetTaken(int black, int white)
        {
            // A count of zero or less leaves the label empty instead of showing 0.
            LblTakenOfBU.text = black <= 0 ? string.Empty : black.ToString();
            LblTakenOfWU.text = white <= 0 ? string.Empty : white.ToString();
        }

        public void PlayPebbleEffect(bool black, bool white)
        {
            // True tints the pebble light pink; false returns it to white.
            SprBlackPebble.color = black == false ? pebbleColor1 : pebbleColor2;
            SprWhitePebble.color = white == false ? pebbleColor1 : pebbleColor2;
        }

        public void SetPlayer(MatchInfo mi)
        {
            if (!string.IsNullOrEmpty(mi.BlackPlayer))
            {
                // The grade text is taken from the player string and then removed from it to leave
                // the name. With no grade the whole string is the name.
                LblBlackGrade.text = User.GetGradeInUserName(mi.BlackPlayer);
                // Replace removes every occurrence of the grade text from the player string, not
                // only the first one.
                LblBlackName.text = LblBlackGrade.text.Length == 0 ? mi.BlackPlayer : mi.BlackPlayer.Replace(LblBlackGrade.text, string.Empty);
            }
            else
            {
                // A null or empty player string shows placeholder marks for both the grade and the
                // name.
                LblBlackGrade.text = "?";
                LblBlackName.text = "???";
            }


            if (!string.IsNullOrEmpty(mi.WhitePlayer))
            {
                LblWhiteGrade.text = User.GetGradeInUserName(mi.WhitePlayer);
                LblWhiteName.text = LblWhiteGrade.text.Length == 0 ? mi.WhitePlayer : mi.WhitePlayer.Replace(LblWhiteGrade.text, string.Empty);
            }
            else
            {
                LblWhiteGrade.text = "?";
                LblWhiteName.text = "???";
            }
        }

        public void SetTurnType(int type)
        {
            _typeTurn = type;

            // Any type other than 1 or 2 hides both turn layouts.
            NGUITools.SetActive(GbjTurnUI1, type == 1);
            NGUITools.SetActive(GbjTurnUI2, type == 2);
        }

        public void SetScoreType(int type)
        {
            _typeScore = type;

            // Type 3 only shows the extra group; SetGameScore writes no score labels for it.
            NGUITools.SetActive(GbjScoreUI1, type == 1);
            NGUITools.SetActive(GbjScoreUI2, type == 2);
            NGUITools.SetActive(GbjScoreUI3, type == 3);
        }

        public void SetInfo(string text)
        {
            // Only the second turn layout has an info label, so other types ignore this call.
            if (_typeTurn == 2)
            {
                LblInfo.text = text;
            }
        }

        public void SetTurn(int turn)
        {
            // Turn 12 becomes "12" followed by the localized turn suffix.
            string ss = string.Format("{0}{1}", turn, StringGetter.Get("word/turnending"));

            if (_typeTurn == 1)
            {
                LblTurn.text = ss;
            }
            else if (_typeTurn == 2)
            {
                LblTurn2.text = ss;
            }
        }

        public void SetGameScore(GameInfo gi)
        {
            // The turn shown is the progressed turn, using whichever turn layout is active.
            this.SetTurn(gi.ProgressedTurn);

            // With a PredictPercentage of 42 the rate reads "42%"; the rank and vote counts take
            // localized suffixes in the same way.
            string ss = string.Format("{0}{1}", gi.PredictPercentage, "%");
            string rr = string.Format("{0}{1}", gi.Rank, StringGetter.Get("word/rankending"));
            string vv = string.Format("{0}{1}", gi.WinnerCount, StringGetter.Get("word/people"));

            if (_typeScore == 1)
            {
                // The "##,##0" format groups thousands: with a comma separator, 1234567 shows as
                // 1,234,567, and 0 shows as 0.
                LblTotalPoint.text = gi.Point.ToString("##,##0");
                LblTurnPoint.text = gi.WinPointForRound.ToString("##,##0");
                LblRate.text = ss;
                LblRank.text = rr;
                LblVote.text = vv;
            }
            else if (_typeScore == 2)
            {
                LblRate2.text = ss;
                LblRank2.text = rr;
                LblVote2.text = vv;
            }
        }
    }
}
