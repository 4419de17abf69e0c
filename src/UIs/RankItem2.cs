/*
 * Fills a compact ranking row from a Rank: a best or worst label, the player name and a score
 * formatted by mode. The mode numbering here differs from RankItem's.
 */
using UnityEngine;

using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Utils;
using Veltafen.Client.HandTalk.Managers;

namespace Veltafen.Client.HandTalk.UIs
{
    /// <summary>
    /// Best or worst row: a negative No shows "Worst" in blue, otherwise "Best" in gold; the
    /// rank number is not shown.
    /// </summary>
    public class RankItem2 : AbstractListItem
    {
        public UILabel LblPlayer;
        public UILabel LblPoint;
        public UILabel LblRank;

        public void SetData(Rank rank, int mode)
        {
            // Both branches set the color, so a reused row never keeps an old one, and No 0 counts
            // as Best. Format has no placeholder, so No only selects the branch.
            if (rank.No < 0)
            {
                this.LblRank.color = new Color(100f / 255f, 170f / 255f, 1f);
                this.LblRank.text = string.Format("Worst", rank.No);
            }
            else
            {
                this.LblRank.color = new Color(1f, 0.76f, 0.05f);
                this.LblRank.text = string.Format("Best", rank.No);
            }

            this.LblPlayer.text = rank.Name;
            if (string.IsNullOrEmpty(rank.Score))
            {
                this.LblPoint.text = string.Empty;
            }
            else
            {
                // Here mode 0 is the point count, and modes 2 and 3 both use the count word. In
                // RankItem, 2 is points and 3 is counts; mode 1 is the percentage in both. Any
                // other mode shows Score unformatted.
                switch (mode)
                {
                    // 승률
                    case 1 :
                        this.LblPoint.text = string.Format("{0:N1}%", MyConvert.ToFloat(rank.Score));
                        break;
                    //승수
                    case 0 :
                        this.LblPoint.text = string.Format("{0:##,##0}{1}", MyConvert.ToULong(rank.Score), StringGetter.Get("word/point"));
                        break;
                    // 대국수
                    case 2 :
                        this.LblPoint.text = string.Format("{0:##,##0}{1}", MyConvert.ToUInt(rank.Score), StringGetter.Get("word/count2"));
                        break;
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
