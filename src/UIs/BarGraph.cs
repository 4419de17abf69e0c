/*
 * Draws two bar series over up to four rows inside a fixed content box. The A series takes an
 * overall percentage and the B series a personal one. Awake collects the child labels and sprites
 * once and clears their text. Either Set overload then sets a title, turns its input into rows and
 * passes each to setBar, which scales the percentages by getHeightUnit. Null or empty input falls
 * back to setEmpty.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Utils;

namespace Veltafen.Client.HandTalk.UIs
{
    public class BarGraph : MonoBehaviour
    {
        public UIWidget WgtContentBox;
        public UILabel	LblTitle;
        public UILabel	LblAName;
        public UILabel	LblBName;
        public GameObject    GbjOrdinalBox;
        public GameObject    GbjABox;
        public GameObject    GbjBBox;
        public GameObject	GbjATextBox;
        public GameObject	GbjBTextBox;

        /// <summary>
        /// These arrays are indexed in parallel by row. Awake clears text for as many rows as
        /// _Ordinals has, while the Set methods write rows 0 to 3.
        /// </summary>
        UILabel[] _Ordinals;
        UILabel[]  _ATexts;
        UILabel[]  _BTexts;
        UISprite[] _ABars;
        UISprite[] _BBars;

        float _HeightUnit = 0.0F;

        void Awake()
        {
            _Ordinals = GbjOrdinalBox.GetComponentsInChildren<UILabel>();
            _ABars    = GbjABox.GetComponentsInChildren<UISprite>();
            _BBars    = GbjBBox.GetComponentsInChildren<UISprite>();
            _ATexts   = GbjATextBox.GetComponentsInChildren<UILabel>();
            _BTexts   = GbjBTextBox.GetComponentsInChildren<UILabel>();

            LblTitle.text = LblBName.text = LblAName.text = string.Empty;
            for (int i = 0; i < _Ordinals.Length; ++i)
            {
                _Ordinals[i].text =
                    _ATexts[i].text =
                    _BTexts[i].text = string.Empty;
            }

            LblAName.text = StringGetter.Get("word/all");
            LblBName.text = StringGetter.Get("word/me");
        }

        public void Set(List<StatisticsOfGame> item)
        {
            LblTitle.text = StringGetter.Get("word/challenges/predictperchallenge");

            if (null == item || item.Count.Equals(0))
            {
                setEmpty();
                return;
            }

            // Keeps the last four entries. With six, Skip(2) leaves entries 2 to 5 on rows 0 to 3.
            // With three, only rows 0 to 2 are written, and row 3 keeps whatever it showed before.
            IEnumerable<StatisticsOfGame> dq = item;
            int max = 4;
            if (item.Count > 4)
            {
                dq = item.Skip(item.Count - 4);
            }
            else if (item.Count < 4)
            {
                max = item.Count;
            }

            for (int i = 0; i < max; ++i)
            {
	            StatisticsOfGame elem = dq.ElementAt(i);

                // Entries with a GameDate are labelled as a yy.MM.dd date; the rest are labelled by
                // row number, as in "#3".
                setBar(i, elem.GameDate.HasValue ? string.Format ("{0:yy.MM.dd}", elem.GameDate) : string.Format("#{0}", elem.GameOrdinal), elem.TotalPredictPercentage, elem.MyPredictPercentage);
            }
        }

        public void Set(List<string[]> item)
        {
            LblTitle.text = StringGetter.Get("word/myinfo/predictperterm");
            
            if (null == item || item.Count.Equals(0))
            {
                setEmpty();
                return;
            }
            
            // item[1] feeds the A bars and item[0] the B bars. Row i is labelled 3 - i with the
            // week suffix, so the rows run 3, 2 and 1 weeks back and then this week.
            for (int i = 0; i < 4; ++i)
            {
                int diff = 3 - i;
                setBar(i, !diff.Equals(0) ? string.Format("{0}{1}", diff, StringGetter.Get("word/myinfo/weekbeforeending")) : StringGetter.Get("word/myinfo/thisweek"), MyConvert.ToFloat(item[1][i]), MyConvert.ToFloat(item[0][i]));
            }
        }

        float getHeightUnit()
        {
            // The unit is computed on first use and cached, so later height changes are not picked
            // up. A zero-height box yields zero, which is recomputed on the next call. A box 200
            // high gives 2, so 45 percent lifts a bar's top anchor by 90.
            if (_HeightUnit.Equals(0.0F))
            {
                _HeightUnit = WgtContentBox.height / 100.0F;
            }
            return _HeightUnit;
        }

        void setBar(int index, string ordinal, float allsc, float minesc)
        {
            _Ordinals[index].text = ordinal;
            _ABars[index].topAnchor.Set(0, getHeightUnit() * allsc);
            _BBars[index].topAnchor.Set(0, getHeightUnit() * minesc);
            // N1 gives one decimal place in the current culture, so 45.26 shows as 45.3.
            _ATexts[index].text = string.Format("{0:N1}", allsc);
            _BTexts[index].text = string.Format("{0:N1}", minesc);
        }

        void setEmpty()
        {
            for (int i = 0; i < 4; ++i)
            {
                setBar(i, string.Empty, 0, 0);
            }
        }
    }
}
