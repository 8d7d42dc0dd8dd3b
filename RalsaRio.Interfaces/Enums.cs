namespace RalsaRio.Interfaces
{
    /// <summary>The remote web services: the account service and the content service.</summary>
    public enum WebService
    {
        Account = 0,
        Content = 1
    }

    public enum RequestHttpVerb
    {
        POST,
        PUT
    }

    public enum PostType
    {
        Json
    }

    /// <summary>
    /// State of a download task. The download centre sets NotStarted (queued), Running, Completed
    /// and Failed; a module's mark of a task asked for again (Waiting, Retry, Copying) and 019's mark
    /// of an ended stream (Finish) are states of their own.
    /// </summary>
    public enum DTaskState
    {
        NotStarted = 0,
        Running = 1,
        Completed = 2,
        Failed = 3,
        Waiting = 4,
        Retry = 5,
        Copying = 6,
        Finish = 7
    }

    public static class GlobalEnums
    {
        /// <summary>Codes of the JSON answers that the pages read.</summary>
        public enum ForumStatus
        {
            NotActiveServerLogined = 1,
            NotLogined = 3
        }

        /// <summary>Product type, the ctype of favourites and the module of download tasks.</summary>
        public enum ProductType
        {
            Case = 1,
            Material = 3,
            Pattern = 4,
            Toolbox = 5,
            Share = 7
        }
    }
}
