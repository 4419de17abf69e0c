/*
 * Plots up to four points for each of two or three percentage series on a small chart and joins
 * each series with immediate-mode GL lines. Either Set overload rebuilds the point objects under
 * the series containers, sets the axis labels, prepares the shared line material and records that
 * data exists. OnGUI then reads the child positions of those containers and draws segments between
 * neighbours. It draws only when VisibleLine has turned drawing on and no UIPanel is deeper than
 * PanelDepth. The per-game overload hides the third series; the string-array overload shows it.
 */
using UnityEngine;
using System.Collections.Generic;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Utils;
using UniLinq;

namespace Veltafen.Client.HandTalk.UIs
{
    public class DrawStatisticsLine : MonoBehaviour
    {
        public GameObject GbjOrdinal;
        public GameObject GbjLineA;
        public GameObject GbjLineB;
        public GameObject GbjLineC;

        public UILabel LblA;
        public UILabel LblB;
        public UILabel LblC;

        public GameObject GbjPointC;

        /// <summary>
        /// This is the depth the chart is compared against; if any UIPanel has a greater depth,
        /// OnGUI draws no lines.
        /// </summary>
        public int PanelDepth;

        /// <summary>
        /// Both flags must be true for OnGUI to draw. _visibleLine starts false, so nothing is
        /// drawn until VisibleLine(true) is called.
        /// </summary>
        private bool _visibleLine;
        private bool _hasData;

        /// <summary>
        /// Created once by createLineMaterial and reused afterwards; the three line colours are set
        /// at the same time.
        /// </summary>
        Material lineMaterial;
        Color lineColorA;
        Color lineColorB;
        Color lineColorC;

        public void Set(List<StatisticsOfGame> list)
        {
            UIUtil.DestroyChildren(GbjOrdinal);
            UIUtil.DestroyChildren(GbjLineA);
            UIUtil.DestroyChildren(GbjLineB);
            NGUITools.SetActive(GbjLineC, false);
            NGUITools.SetActive(GbjPointC, false);

            LblA.text = StringGetter.Get("word/me");
            LblB.text = StringGetter.Get("word/all");

            if (list != null && list.Count > 0)
            {
                var ss = GbjLineA.GetComponent<UIWidget>().CalculateBounds().size;

                // Four slots span the width of series A's bounds: dx is a third of that width, so
                // points sit at 0, dx, 2dx and 3dx. dy maps a percentage to a height; with a
                // 200-unit-high area dy is 2, and 45% lands at y 90.
                float dx = ss.x / 3f;
                float dy = ss.y / 100f;
                float cx = 0;

                // At most the first four entries are plotted; a shorter list stops early.
                for (int ii = 0; ii < 4; ii++)
                {
                    if (ii >= list.Count) { break; }

                    StatisticsOfGame info = list[ii];

                    var obj = (GameObject)Instantiate(Resources.Load("Prefabs/UI/PointLabel"));
                    obj.transform.parent = GbjOrdinal.transform;
                    obj.transform.localScale = Vector3.one;
                    obj.transform.localPosition = new Vector3(cx, 0, 0);
                    // Labels the point with the date when GameDate is set, otherwise with "#" and
                    // the game ordinal.
                    obj.GetComponent<UILabel>().text = info.GameDate == null ? ("#" + info.GameOrdinal) : string.Format("{0:yy.MM.dd}", info.GameDate);

                    obj = (GameObject)Instantiate(Resources.Load("Prefabs/UI/PointA"));
                    obj.transform.parent = GbjLineA.transform;
                    obj.transform.localScale = Vector3.one;
                    obj.transform.localPosition = new Vector3(cx, dy * info.MyPredictPercentage, 0);
                    // Points are named by their index, but the drawing code relies on child order,
                    // which follows the order in which points are added.
                    obj.name = ii.ToString();

                    obj = (GameObject)Instantiate(Resources.Load("Prefabs/UI/PointB"));
                    obj.transform.parent = GbjLineB.transform;
                    obj.transform.localScale = Vector3.one;
                    obj.transform.localPosition = new Vector3(cx, dy * info.TotalPredictPercentage, 0);
                    obj.name = ii.ToString();

                    cx += dx;
                }

                // The material is created here so that it exists before _hasData lets OnGUI use
                // it.
                createLineMaterial();
                _hasData = true;
            }
            else
            {
                // Null or empty input leaves the containers empty and turns line drawing off.
                _hasData = false;
            }
        }

        public void Set(List<string[]> list)
        {
            UIUtil.DestroyChildren(GbjOrdinal);
            UIUtil.DestroyChildren(GbjLineA);
            UIUtil.DestroyChildren(GbjLineB);
            // Series C is emptied and shown again, as the per-game overload hides it.
            UIUtil.DestroyChildren(GbjLineC);
            NGUITools.SetActive(GbjLineC, true);
            NGUITools.SetActive(GbjPointC, true);

            LblA.text = StringGetter.Get("word/me");
            LblB.text = StringGetter.Get("word/all");
            LblC.text = StringGetter.Get("word/cumulativeness");

            if (list != null && list.Count > 0)
            {
                var ss = GbjLineA.GetComponent<UIWidget>().CalculateBounds().size;

                float dx = ss.x / 3f;
                float dy = ss.y / 100f;
                float cx = 0;

                for (int ii = 0; ii < 4; ii++)
                {
                    if (ii >= list.Count) { break; }

                    string[] info = list[ii];

                    var obj = (GameObject)Instantiate(Resources.Load("Prefabs/UI/PointLabel"));
                    obj.transform.parent = GbjOrdinal.transform;
                    obj.transform.localScale = Vector3.one;
                    obj.transform.localPosition = new Vector3(cx, 0, 0);
                    // The labels count down: the first entry gets 4 and the fourth gets 1, each
                    // followed by the localized suffix.
                    obj.GetComponent<UILabel>().text = string.Format("{0}{1}", 4 - ii, StringGetter.Get("word/weekbeforeending"));

                    obj = (GameObject)Instantiate(Resources.Load("Prefabs/UI/PointA"));
                    obj.transform.parent = GbjLineA.transform;
                    obj.transform.localScale = Vector3.one;
                    // Each entry must hold at least three strings. Index 0 feeds series A, index 1
                    // series B and index 2 series C, each parsed by MyConvert.ToFloat.
                    obj.transform.localPosition = new Vector3(cx, dy * MyConvert.ToFloat(info[0]), 0);
                    obj.name = ii.ToString();

                    obj = (GameObject)Instantiate(Resources.Load("Prefabs/UI/PointB"));
                    obj.transform.parent = GbjLineB.transform;
                    obj.transform.localScale = Vector3.one;
                    obj.transform.localPosition = new Vector3(cx, dy * MyConvert.ToFloat(info[1]), 0);
                    obj.name = ii.ToString();

                    obj = (GameObject)Instantiate(Resources.Load("Prefabs/UI/PointC"));
                    obj.transform.parent = GbjLineC.transform;
                    obj.transform.localScale = Vector3.one;
                    obj.transform.localPosition = new Vector3(cx, dy * MyConvert.ToFloat(info[2]), 0);
                    obj.name = ii.ToString();

                    cx += dx;
                }

                createLineMaterial();
                _hasData = true;
            }
            else
            {
                _hasData = false;
            }
        }

        void createLineMaterial()
        {
            if (!lineMaterial)
            {
                // Builds the material from inline shader source that is alpha-blended and unculled
                // and binds vertex colour, so the GL.Color values show in the lines.
                lineMaterial = new Material("Shader \"Lines/Colored Blended\" {" +
                                            "SubShader { Tags { \"RenderType\"=\"Transparent\" } " +
                                            "Pass {" +
                                            "     Blend SrcAlpha OneMinusSrcAlpha " +
                                            "     ZWrite On ZTest LEqual Cull Off Fog { Mode Off }" +
                                            "     BindChannels {" +
                                            "      Bind \"vertex\", vertex Bind \"color\", color }" +
                                            "} } }");

                // HideAndDontSave keeps the material and its shader out of the hierarchy, keeps
                // them from being saved and stops them from being unloaded as unused.
                lineMaterial.hideFlags = HideFlags.HideAndDontSave;
                lineMaterial.shader.hideFlags = HideFlags.HideAndDontSave;

                lineColorA = new Color(0.922f, 0.506f, 0.506f);
                lineColorB = new Color(0.463f, 0.573f, 0.796f);
                lineColorC = new Color(0.745f, 0.847f, 0.341f);
            }
        }

        void OnGUI()
        {
            if (!_visibleLine || !_hasData) { return; }

            // If any panel has a greater depth than PanelDepth, nothing is drawn in this call.
            var panelDpeht = UIPanel.list.Max(obj => obj.depth);
            if (panelDpeht > this.PanelDepth) { return; }

            lineMaterial.SetPass(0);

            GL.Begin(GL.LINES);
            GL.Color(lineColorA);

            // Each child's position ends the open segment and starts the next one. With points p0
            // to p3 the calls give segments p0-p1, p1-p2 and p2-p3, while the single-vertex
            // batches at the start and end draw nothing.
            for (int ii = 0; ii < GbjLineA.transform.childCount; ii++)
            {
                var obj = GbjLineA.transform.GetChild(ii);
                GL.Vertex(obj.position);
                GL.End();
                GL.Begin(GL.LINES);
                GL.Vertex(obj.position);

            }
            GL.End();

            GL.Begin(GL.LINES);
            GL.Color(lineColorB);

            for (int ii = 0; ii < GbjLineB.transform.childCount; ii++)
            {
                var obj = GbjLineB.transform.GetChild(ii);
                GL.Vertex(obj.position);
                GL.End();
                GL.Begin(GL.LINES);
                GL.Vertex(obj.position);
            }
            GL.End();

            // Series C is drawn only while its container is active, and only the string-array
            // overload makes it active.
            if (NGUITools.GetActive(GbjLineC))
            {
                GL.Begin(GL.LINES);
                GL.Color(lineColorC);

                for (int ii = 0; ii < GbjLineC.transform.childCount; ii++)
                {
                    var obj = GbjLineC.transform.GetChild(ii);
                    GL.Vertex(obj.position);
                    GL.End();
                    GL.Begin(GL.LINES);
                    GL.Vertex(obj.position);
                }
                GL.End();
            }
        }

        /// <summary>
        /// This only toggles drawing; the plotted points stay in place either way.
        /// </summary>
        public void VisibleLine(bool visible)
        {
            this._visibleLine = visible;
        }
    }
}
