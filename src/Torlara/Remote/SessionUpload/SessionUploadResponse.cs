/*
 * Result of a session upload: a Scenario plus optional text content, built through Failure or
 * Success.
 */
namespace Torlara.Remote.SessionUpload
{
    internal class SessionUploadResponse
    {
        /// <summary>
        /// The factories below set only Fail or Success.
        /// </summary>
        internal enum Scenario { Fail, Success, Timeout }
        Scenario scenario;
        string content;

        public static SessionUploadResponse Failure(string responseAsJSON = null)
        {
            return new SessionUploadResponse() { content = responseAsJSON, scenario = Scenario.Fail };
        }

        public static SessionUploadResponse Success(string responseAsJson = null)
        {
            return new SessionUploadResponse() { scenario = Scenario.Success, content = responseAsJson };
        }

        /// <summary>
        /// Leaves scenario at its default, Fail (the first enum member), and content null.
        /// </summary>
        public SessionUploadResponse()
        {

        }

        public string GetContent() { return content; }

        public Scenario GetScenario() { return scenario; }


    }
}
