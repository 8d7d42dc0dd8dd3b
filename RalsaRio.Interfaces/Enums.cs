namespace RalsaRio.Interfaces
{
    /// <summary>
    /// The remote web services. The parts name them by many aliases; each alias has the value of the
    /// endpoint that serves it: 0 the account service, 1 the content service.
    /// </summary>
    public enum WebService
    {
        Account = 0,
        Active = Account,
        AppPlat = Account,
        AppUser = Account,
        Data = Account,
        HandleRequest = Account,
        MainServer = Account,
        MainWebApi = Account,
        SSC_Web = Account,
        User = Account,
        UserService = Account,

        Conent = 1,
        Content = Conent,
        AppPublic = Conent,
        Case = Conent,
        CaseServer = Conent,
        Com = Conent,
        Help = Conent,
        Json = Conent,
        PMSServer = Conent,
        QuizService = Conent,
        RalsaRio2Server = Conent,
        RalsaRioFarm = Conent,
        TemplateLib = Conent,
        UserServer = Conent,
        UserWebApi = Conent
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
    /// and Failed, which the modules name in their own words; a module's mark of a task asked for
    /// again (Waiting, Retry, Copying) and 019's mark of an ended stream (Finish) are states of
    /// their own.
    /// </summary>
    public enum DTaskState
    {
        NotStarted = 0,

        Running = 1,
        Downloading = Running,

        Completed = 2,
        Finished = Completed,
        Success = Completed,
        Downloaded = Completed,

        Failed = 3,
        Fail = Failed,
        Error = Failed,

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
