/*
 * Routes quiz command names to static wrappers, each passing one JSON string to
 * RequestService._contentService and returning its reply. Router is the only entry point that
 * picks a wrapper by name; each wrapper can also be called directly.
 */
using RalsaRio.Interfaces;
using Newtonsoft.Json.Linq;

namespace RequestModule.Modules
{
    public class Quiz
    {
        /// <summary>
        /// Unknown command names fall through and return null. Only args[0] is used; an empty args
        /// throws IndexOutOfRangeException and a null first argument throws NullReferenceException.
        /// RequestData catches both and returns null.
        /// </summary>
        public static string Router(string commandName, object[] args)
        {
            string result = null;

            // The switch compares strings exactly and is case-sensitive, so "getquizlist" matches
            // no case and the result stays null.
            switch (commandName)
            {
                case "GetQuizList":
                    // A string argument passes through as itself; any other object is turned into
                    // text by its own ToString before it is forwarded.
                    result = GetQuizList(args[0].ToString());
                    break;
                case "GetOneQuizInfo":
                    result = GetOneQuizInfo(args[0].ToString());
                    break;
                case "GetQuizRelatedCase":
                    result = GetQuizRelatedCase(args[0].ToString());
                    break;
                case "GetQuizQuestAnswer":
                    result = GetQuizQuestAnswer(args[0].ToString());
                    break;
                // Commands that submit answers or update scores are routed in the same way as the
                // read commands, with no extra checks here.
                case "SubmitQuizQuestAnswer":
                    result = SubmitQuizQuestAnswer(args[0].ToString());
                    break;
                case "GetQuizCommentInfo":
                    result = GetQuizCommentInfo(args[0].ToString());
                    break;
                case "GetQuizRecommendCase":
                    result = GetQuizRecommendCase(args[0].ToString());
                    break;
                case "UpdateQuizUserScoreRate":
                    result = UpdateQuizUserScoreRate(args[0].ToString());
                    break;
            }

            return result;
        }

        /// <summary>
        /// Each wrapper hands the JSON string unchanged to the shared content service. It throws
        /// NullReferenceException until ConnectServer has created that service.
        /// </summary>
        public static string GetQuizList(string json)
        {
            return RequestService._contentService.GetQuizList(json);
        }

        public static string GetOneQuizInfo(string json)
        {
            return RequestService._contentService.GetOneQuizInfo(json);
        }

        public static string GetQuizRelatedCase(string json)
        {
            return RequestService._contentService.GetQuizRelatedCase(json);
        }

        public static string GetQuizQuestAnswer(string json)
        {
            return RequestService._contentService.GetQuizQuestAnswer(json);
        }

        public static string SubmitQuizQuestAnswer(string json)
        {
            return RequestService._contentService.SubmitQuizQuestAnswer(json);
        }

        public static string GetQuizCommentInfo(string json)
        {
            return RequestService._contentService.GetQuizCommentInfo(json);
        }

        public static string GetQuizRecommendCase(string json)
        {
            return RequestService._contentService.GetQuizRecommendCase(json);
        }

        public static string UpdateQuizUserScoreRate(string json)
        {
            return RequestService._contentService.UpdateQuizUserScoreRate(json);
        }
    }
}
