/*
 * Keeps the shared GlobalStates.Bookmarks list capped in size and stores it as one binary file
 * under the user data path. LoadBookmarks reads that file through a binder that admits only
 * bookmark types, and it records whether an existing file could not be read. AddBookmark changes
 * the shared list in place and then saves it. SaveBookmarks refuses to write while that flag is
 * set, so a file that failed to load is never replaced.
 */
namespace RalsaRio.Bookmarks
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using RalsaRio.Interfaces;
    using RalsaRio.Interfaces.Services;

    public class BookmarkService : IBookmarkService
    {
        /// <summary>
        /// 	书签文件存在却读不出时为 true，此时不覆盖该文件
        /// </summary>
        private bool unreadable;

        #region Methods

        /// <summary>
        /// 	检查书签本的最大容量
        /// </summary>
        /// <returns>
        /// 	允许添加书签的最大容量
        /// </returns>
        private int CheckMaxSize()
        {
            // The cap is 40 when team data is present and 10 otherwise.
            if (!string.IsNullOrEmpty(GlobalStates.TeamJson))
            {
                return 40;
            }

            return 10;
        }

        /// <summary>
        /// 	添加书签
        /// </summary>
        /// <param name="title">
        /// 	标题
        /// </param>
        /// <param name="type">
        /// 	类型
        /// </param>
        /// <param name="url">
        /// 	地址
        /// </param>
        /// <returns>
        /// 	添加结果
        /// </returns>
        public bool AddBookmark(string title, int type, string url)
        {
            try
            {
                Bookmark bookmark = new Bookmark { Title = title, Type = type, Url = url };
                // This copy is taken before any change, so a failed save can restore the earlier
                // contents and order.
                List<Bookmark> before = new List<Bookmark>(GlobalStates.Bookmarks);
                // Entries match by Url only, and Find returns the first match, so only that one
                // entry is removed.
                Bookmark target = GlobalStates.Bookmarks.Find(c => c.Url == url);

                // 如果已经存在，则替换
                if (target != null)
                {
                    // Replacing an entry moves it to the end and never evicts another one, so the
                    // count stays the same.
                    GlobalStates.Bookmarks.Remove(target);
                }
                else if (GlobalStates.Bookmarks.Count >= this.CheckMaxSize())
                {
                    // 不存在，则添加，但是要确认第一个删除，不过需要注意容量
                    GlobalStates.Bookmarks.RemoveAt(0);
                }

                // With the cap at 10 and 10 entries, a new URL first drops index 0, the earliest
                // kept entry, and is then appended, leaving 10.
                GlobalStates.Bookmarks.Add(bookmark);
                if (this.SaveBookmarks())
                {
                    return true;
                }

                // A failed save puts the list back as it was, so memory and disk still agree.
                GlobalStates.Bookmarks.Clear();
                GlobalStates.Bookmarks.AddRange(before);
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 	将书签信息保存到硬盘
        /// </summary>
        /// <returns>
        /// 	保存操作成功时，则返回为 true，否则为 false。
        /// </returns>
        private bool SaveBookmarks()
        {
            Stream stream = null;
            // While the flag is set, every save fails, so each AddBookmark rolls back and returns
            // false until a load succeeds or the file is gone.
            if (this.unreadable)
            {
                return false;
            }

            try
            {
                IFormatter formatter = new BinaryFormatter();
                // FileMode.Create truncates any existing file, so the whole list is rewritten on
                // each save.
                stream = new FileStream(GlobalStates.UserDataPath + GlobalConstants.BookmarkFile, FileMode.Create, FileAccess.Write, FileShare.None);
                formatter.Serialize(stream, GlobalStates.Bookmarks);
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                    stream = null;
                }
            }
        }

        /// <summary>
        /// 	加载书签
        /// </summary>
        /// <returns>
        /// 	书签数组
        /// </returns>
        public List<Bookmark> LoadBookmarks()
        {
            Stream stream = null;
            // The flag is reset on each load, so a successful load makes saving possible again.
            this.unreadable = false;
            try
            {
                IFormatter formatter = new BinaryFormatter();
                formatter.Binder = new BookmarkBinder();
                stream = new FileStream(GlobalStates.UserDataPath + GlobalConstants.BookmarkFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                // A file whose root object is some other type fails this cast, and the catch below
                // handles it.
                return (List<Bookmark>)formatter.Deserialize(stream);
            }
            catch
            {
                // A missing, unreadable or rejected file all give an empty list; one that exists is
                // kept from being overwritten by the next save.
                this.unreadable = File.Exists(GlobalStates.UserDataPath + GlobalConstants.BookmarkFile);
                return new List<Bookmark>();
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                    stream = null;
                }
            }
        }

        #endregion

        /// <summary>
        /// 	只允许反序列化书签相关的类型
        /// </summary>
        private sealed class BookmarkBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                // Only List<Bookmark> itself and types from Bookmark's own assembly pass this
                // check. Any other type, or a name that does not resolve to a null-free Type, is
                // rejected.
                if (type != null && (type == typeof(List<Bookmark>) || type.Assembly == typeof(Bookmark).Assembly))
                {
                    return type;
                }

                // This exception leaves Deserialize and lands in LoadBookmarks' catch, which
                // returns an empty list and marks the existing file as unreadable.
                throw new SerializationException("Unexpected type in bookmark file: " + typeName);
            }
        }
    }
}
