using UnityEngine;
using System;
using System.IO;

namespace Veltafen.Client.HandTalk.Managers
{
    public class LogMng
    {
        private const string tag = "HANDTALK";
        static LogLevel level;
        static string _logpath = null;
        
        public LogMng()
        {
        }
       
        public static void SetLevel(int level)
        {
            // The file path is built here because persistentDataPath is read through Unity.
            LogMng.level = (LogLevel)level;
            
            // File
            _logpath = Application.persistentDataPath + "/handtalk.txt";
        }

        public static void Log(string log)
        {
            Log(level, log);
        }

        /// <summary>
        /// A level other than VIEW or WRITE drops the message without any output.
        /// </summary>
        public static void Log(LogLevel level, string log)
        {
            switch (level)
            {
                case LogLevel.VIEW: // 로그 보기
                    Debug.Log(tag + ";" + log);
                    break;

                case LogLevel.WRITE: // 로그 쓰기
                    if (string.IsNullOrEmpty(_logpath))
                        _logpath = Application.persistentDataPath + "/handtalk.txt";

                    if (!File.Exists(_logpath))   // 파일이 없으면
                    {
                        // The created stream is disposed at once so that AppendText can open the
                        // file.
                        using (var fs = File.Create(_logpath))
                        {
                            // File.Create 함수는 File을 생성하고 리턴까지 한다.
                            // 파일을 Create하고 받은 Stream을 바로 닫아 주지 않으 경우 다른 작업이 불가능 할 수 있다.
                        }
                    }

                    // 로그 파일에 로그 표시
                    using (var sw = File.AppendText(_logpath))
                    {
                        sw.WriteLine(string.Format("{0:yyMMddHHmmssffff};{1}", DateTime.Now, log));
                        sw.Flush();
                    }
                    break;
            }
        }
    }
}
