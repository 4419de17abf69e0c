/*
 * Serves help entries from a bundled XML resource through one shared instance. The resource is
 * read and deserialized on the first call to either public method, and the list stays in memory
 * after that.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Veltafen.Client.HandTalk.Models;
using UnityEngine;

namespace Veltafen.Client.HandTalk.DataAccess
{
    public class HelpRepository
    {
        #region fields
        private static readonly HelpRepository instance;

        private List<Help> helpList;
        #endregion

        #region constructors and destructors
        private HelpRepository()
        {
        }

        static HelpRepository()
        {
            instance = new HelpRepository();
        }
        #endregion

        #region properties
        public static HelpRepository Instance => instance;
        #endregion

        #region methods
        /// <summary>
        /// 도움말 목록을 리턴한다.
        /// </summary>
        public List<Help> GetList()
        {
            // The resource is loaded lazily and only once, because later calls find helpList
            // already set.
            if(helpList == null)
            {
                loadListFromFile();
            }
            return helpList;
        }

        /// <summary>
        /// ID로 도움말 아이템을 불러온다.
        /// </summary>
        public Help GetItem(int helpID)
        {
            int item_id = helpID;
            if(helpList == null)
            {
                loadListFromFile();
            }
            // Returns the first entry whose No matches, or null when no entry has that ID.
            return helpList.FirstOrDefault(a => a.No.Equals(item_id));
        }

        /// <summary>
        /// 파일로부터 도움말 목록을 읽어들인다.
        /// </summary>
        private void loadListFromFile()
        {
            TextAsset textAsset = (TextAsset) Resources.Load("helps");
            // The resource text must hold an XML array of Help elements, or deserialization fails.
            XmlSerializer serializer = new XmlSerializer(typeof(Help[]));

            using (StringReader reader = new StringReader(textAsset.text))
            {
                Help[] result = (Help[]) serializer.Deserialize(reader);
                helpList = result.ToList();
            }
        }
        #endregion
    }
}
