/*
 * Fills a ranking row from a Rank: the position, a rank-change marker, the player name and a score
 * formatted according to mode.
 */
using UnityEngine;

using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Utils;
using Veltafen.Client.HandTalk.Managers;

namespace Veltafen.Client.HandTalk.UIs
{
    public class RankItem : AbstractListItem
    {
        public UILabel LblChange;
        public UILabel LblPlayer;
        public UILabel LblPoint;
        public UILabel LblRank;

        /// <summary>
        /// No 0 means unranked: no rank and no change shown. Ranks 1 to 10 are shown in gold.
        /// </summary>
        public void SetData(Rank rank, int mode)
        {
            // Only ranks 1 to 10 set a color; other ranks keep whatever color the label already
            // has. A negative No also leaves the rank text empty, but it still goes through the
            // change branch below.
            if (rank.No > 0)
            {
                if (rank.No <= 10)
                {
                    this.LblRank.color = new Color(1f, 0.76f, 0.05f);
                }
                this.LblRank.text = rank.No.ToString();
            }
            else
            {
                this.LblRank.text = string.Empty;
            }
            switch (rank.No)
            {
                case 0 :
                    this.LblChange.text = string.Empty;
                    break;
                default :
                    if (string.IsNullOrEmpty(rank.Fluctuation))
                    {
                        // An empty Fluctuation is shown as a red bold italic "N" marker.
                        this.LblChange.text = string.Format("[c72229][b][i]N[/i][/b][-]");
                    }
                    else
                    {
                        // Fluctuation is parsed with MyConvert.ToInt, and a change of zero shows
                        // nothing.
                        var diff = MyConvert.ToInt(rank.Fluctuation);
                        if (diff.Equals(0))
                        {
                            this.LblChange.text = string.Empty;
                        }
                        else
                        {
                            // The "##;##" format has a separate negative section with no minus
                            // sign, so the number always shows unsigned and the arrow carries the
                            // direction. For example, -3 gives a blue ▼3 and 5 gives a red ▲5. The
                            // trailing [-] closes the color tag.
                            this.LblChange.text = string.Format("{1}{0:##;##}[-]"
                                                                , diff
                                                                , (diff <= 0) ? "[415f83]▼" : "[c72229]▲");
                        }
                    }
                    break;
            }
            this.LblPlayer.text = rank.Name;
            if (string.IsNullOrEmpty(rank.Score))
            {
                this.LblPoint.text = string.Empty;
            }
            else
            {
                // Mode 1 shows a one-decimal percentage. Mode 2 shows a whole number with group
                // separators plus the localized point word. Mode 3 does the same with the count
                // word. Any other mode shows Score as given. Example: mode 2 with a score of 12345
                // gives "12,345" followed by the point word, in a culture that uses comma
                // separators.
                switch (mode)
                {
                    // 승률
                    case 1 :
                        this.LblPoint.text = string.Format("{0:N1}%", MyConvert.ToFloat(rank.Score));
                        break;
                    //승수
                    case 2 :
                        this.LblPoint.text = string.Format("{0:##,##0}{1}", MyConvert.ToULong(rank.Score), StringGetter.Get("word/point"));
                        break;
                    // 대국수
                    case 3 :
                        this.LblPoint.text = string.Format("{0:##,##0}{1}", MyConvert.ToUInt(rank.Score), StringGetter.Get("word/count2"));
                        break;
                    default :
                        this.LblPoint.text = rank.Score;
                        break;
                }
            }
        }
    }
}
