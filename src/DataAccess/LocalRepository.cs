/*
 * Caches downloaded matches on the device: an index of MatchInfo records in one file, plus each
 * match's Sequence list in its own file under a subfolder, all written and read through Crypto.
 * The index is loaded lazily into matchList by whichever method needs it first, and each save
 * rewrites the whole index. A title record is stored first in the index file, and loading keeps
 * the saved entries only when that record's MatchTitle equals the title passed in. ExistsMatch
 * also requires the saved match to be recent enough.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Models;
using Veltafen.Client.HandTalk.Utils;
using UnityEngine;

namespace Veltafen.Client.HandTalk.DataAccess
{
    public class LocalRepository
    {
        #region fields
        private static readonly LocalRepository instance;

        private string saveFileName;
        private string saveDirName;
        private List<MatchInfo> matchList;

        private int pagePerCount = 10;
        #endregion

        #region constructors and destructors
        private LocalRepository()
        {
            // The index file is savedmatchlist.dat, directly under the app's persistent data
            // folder.
            saveFileName = string.Format("{0}/{1}.dat", Application.persistentDataPath, "savedmatchlist");
            // This folder holds one {matchNumber}.dat Sequence file per saved match, and
            // RemoveFiles deletes it recursively.
            saveDirName = string.Format("{0}/{1}", Application.persistentDataPath, "matchs");
        }

        static LocalRepository()
        {
            instance = new LocalRepository();
        }
        #endregion

        #region properties
        public static LocalRepository Instance => instance;
        #endregion

        #region methods
        /// <summary>
        /// 매치 목록을 페이지 별로 불러온다.
        /// </summary>
        public List<MatchInfo> LoadMatchList(int pageNumber, string titleInfoFile)
        {
            if(matchList == null)
            {
                loadListFromFile(titleInfoFile);
            }

            // matchList stays null when the index file does not exist yet, so an empty page is
            // returned instead.
            if (matchList != null)
            {
                // Pages are 1-based: page 2 skips 10 and takes up to 10, giving matches 11 to 20.
                // A page past the end yields an empty list, and page 0 or less skips nothing and
                // returns the first page.
                List<MatchInfo> pageList = matchList.Skip(pagePerCount * (pageNumber - 1)).Take(pagePerCount).ToList();
                return pageList;
            }

            return new List<MatchInfo>();
        }

        /// <summary>
        /// 해당 매치 정보를 불러온다.
        /// </summary>
        public MatchInfo LoadMatch(int matchNumber)
        {
            int match_id = matchNumber;
            // Searches only the in-memory list filled by LoadMatchList, SaveMatch or ExistsMatch,
            // and returns null when no entry has that number.
            return matchList.FirstOrDefault(g => g.MatchNo.Equals(match_id));
        }

        /// <summary>
        /// 매치와 Sequence 리스트를 저장한다.
        /// </summary>
        public void SaveMatch(MatchInfo matchInfo, List<Sequence> sequences, string titleInfoFile)
        {
            if (matchInfo != null && sequences != null)
            {
                // The download time is stamped here, and existsMatchInfo later measures its 30-day
                // and 10-day rules from it.
                matchInfo.DownloadDate = DateTime.Now;
                saveMatch(matchInfo, titleInfoFile);
                saveSeqToFile(matchInfo.MatchNo, sequences);
            }
        }

        /// <summary>
        /// 매치 Sequence 리스트를 불러온다.
        /// </summary>
        public List<Sequence> LoadSequence(int matchNumber)
        {
            return loadSeqFromFile(matchNumber);
        }

        /// <summary>
        /// 매치 파일이 존재하는지 확인한다.
        /// </summary>
        public bool ExistsMatch(int matchInfoNo, string titleInfoFile)
        {
            // Both a recent enough index entry and the Sequence file must exist, so a file with no
            // such entry counts as absent.
            return existsMatchInfo(matchInfoNo, titleInfoFile) && existsMatchFile(matchInfoNo);
        }

        /// <summary>
        /// 매치 파일 모두를 제거한다.
        /// </summary>
        public void RemoveFiles()
        {
            LogMng.Log("Remove match files");
            if (Directory.Exists(saveDirName))
            {
                Directory.Delete(saveDirName, true);
            }

            if (File.Exists(saveFileName))
            {
                File.Delete(saveFileName);
            }
        }

        /// <summary>
        /// 파일로부터 리스트를 읽어들인다.
        /// </summary>
        private void loadListFromFile(string titleInfoFile)
        {
            if (File.Exists(saveFileName))
            {
                using (Crypto encrypt = new Crypto())
                {
                    MatchInfo[] list = (MatchInfo[]) encrypt.LoadFile(saveFileName, typeof(MatchInfo[]));
                    List<MatchInfo> load_list = list.ToList();
                    // The first stored record is the title header written by saveListToFile, not a
                    // real match, so it is dropped when its MatchTitle equals titleInfoFile.
                    if (load_list.Count > 0 && load_list[0].MatchTitle.Equals(titleInfoFile))
                    {
                        load_list.RemoveAt(0);
                        matchList = load_list;
                    }
                    else
                    {
                        // A header for a different title, or an empty file, leaves an empty list
                        // in memory. The file itself stays until the next save overwrites it.
                        matchList = new List<MatchInfo>();
                    }
                }
            }
        }

        /// <summary>
        /// 저장된 매치 리스트를 파일로 저장한다.
        /// </summary>
        /// <param name="titleInfoFile"></param>
        private void saveListToFile(string titleInfoFile)
        {
            // The title header is prepended only for the write, so it is saved as the first array
            // element. It is then removed so the in-memory list holds only matches again.
            matchList.Insert(0, new MatchInfo() { MatchTitle = titleInfoFile});
            using (Crypto encrypt = new Crypto())
            {
                encrypt.SaveFile(saveFileName, matchList.ToArray());
            }
            matchList.RemoveAt(0);
        }

        /// <summary>
        /// 파일로부터 Sequence를 읽어들인다.
        /// </summary>
        private List<Sequence> loadSeqFromFile(int matchNumber)
        {
            List<Sequence> sequences = new List<Sequence>();
            // Returns an empty list when no Sequence file exists for the match.
            if (existsMatchFile(matchNumber))
            {
                using (Crypto encrypt = new Crypto())
                {
                    string file_path = string.Format("{0}/{1}.dat", saveDirName, matchNumber);
                    Sequence[] list = (Sequence[]) encrypt.LoadFile(file_path, typeof(Sequence[]));
                    sequences = list.ToList();
                }
            }
            return sequences;
        }

        /// <summary>
        /// 매치 파일 존재여부를 확인한다.
        /// </summary>
        private bool existsMatchFile(int matchNumber)
        {
            if (Directory.Exists(saveDirName))
            {
                string file_path = string.Format("{0}/{1}.dat", saveDirName, matchNumber);
                if (File.Exists(file_path))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 매치 정보가 존재하며, 매치가 1달 이내에 다운로드 되었는지와
        /// 매치 일이 다운로드 일보다 10일 이상 지났는지를 체크한다.
        /// </summary>
        private bool existsMatchInfo(int matchInfoNo, string titleInfoFile)
        {
            int match_id = matchInfoNo;
            if (matchList == null)
            {
                loadListFromFile(titleInfoFile);
            }

            if(matchList != null)
            {
                MatchInfo matchInfo = matchList.FirstOrDefault(w => w.MatchNo.Equals(match_id));
                if (matchInfo != null)
                {
                    TimeSpan downDate = DateTime.Now - matchInfo.DownloadDate;
                    // TimeSpan.Days counts whole days, so the cached copy stays valid until 30
                    // full days have passed since the download.
                    if(downDate.Days < 30)
                    {
                        TimeSpan matchDate = matchInfo.DownloadDate - matchInfo.MatchDate;
                        // Example: a download 14 days after the match gives Days 14 > 10, so true;
                        // a download 7 days after gives false.
                        if (matchDate.Days > 10)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// 이벤트 목록을 파일로 저장한다.
        /// </summary>
        private void saveSeqToFile(int matchNumber, List<Sequence> sequences)
        {
            // The folder is created on demand, since it is absent before the first save and after
            // RemoveFiles.
            if(!Directory.Exists(saveDirName))
            {
                Directory.CreateDirectory(saveDirName);
            }

            using (Crypto encrypt = new Crypto())
            {
                string file_path = string.Format("{0}/{1}.dat", saveDirName, matchNumber);
                encrypt.SaveFile(file_path, sequences.ToArray());
            }
        }

        /// <summary>
        /// Replaces any entry with the same MatchNo and puts the new one at the front, so the index
        /// is newest-first without duplicates, then rewrites the whole index file.
        /// </summary>
        private void saveMatch(MatchInfo matchInfo, string titleInfoFile)
        {
            MatchInfo match_info = matchInfo;
            if (matchList == null)
            {
                loadListFromFile(titleInfoFile);
            }

            if (matchList != null)
            {
                matchList.RemoveAll(data => data.MatchNo.Equals(match_info.MatchNo));
                matchList.Insert(0, match_info);
            }
            else
            {
                // Reached when no index file exists yet, so a new list is started with this match.
                matchList = new List<MatchInfo>() { match_info };
            }
            
            saveListToFile(titleInfoFile);
        }
        #endregion
    }
}
