// Stand-in for the site's App_CMS/services/Game.asmx highscore service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace HighscoreServer
{
    /// <summary>
    /// Answers the three form POSTs that the game sends under App_CMS/services/Game.asmx/ and keeps
    /// what it is sent in memory, one store for each application that Create builds.
    /// </summary>
    public static class HighscoreService
    {
        #region Types
        private record Entry(string Username, string GamePageID, string Level, int Score, DateTime Date);

        private record Play(string Username, string GamePageID, string InstanceID);
        #endregion // Types

        #region Public Methods
        public static void Main(string[] args)
        {
            Create(args).Run();
        }

        /// <summary>
        /// Builds the application (args such as "--urls http://127.0.0.1:5080" choose the address)
        /// and maps the three service calls onto a store of its own.
        /// </summary>
        public static WebApplication Create(string[] args)
        {
            WebApplication app = WebApplication.CreateBuilder(args).Build();
            List<Entry> scores = new List<Entry>();
            List<Play> plays = new List<Play>();

            app.MapPost("/App_CMS/services/Game.asmx/FetchHighscores", async (HttpRequest request) =>
            {
                IFormCollection form = await ReadForm(request);
                lock (scores)
                {
                    return List(scores, form["gamePageID"].ToString(), form["level"].ToString());
                }
            });

            app.MapPost("/App_CMS/services/Game.asmx/RegisterHighscore", async (HttpRequest request) =>
            {
                IFormCollection form = await ReadForm(request);
                string username = form["username"].ToString();
                // The game sends key = (score * (username length * 5)) >> 3; any other key was not
                // sent by the game, so the score is refused.
                if (!int.TryParse(form["score"].ToString(), out int score)
                    || !int.TryParse(form["key"].ToString(), out int key)
                    || key != (score * (username.Length * 5)) >> 3)
                {
                    return Results.BadRequest();
                }
                lock (scores)
                {
                    scores.Add(new Entry(username, form["gamePageID"].ToString(), form["level"].ToString(), score, DateTime.Now));
                    return List(scores, form["gamePageID"].ToString(), form["level"].ToString());
                }
            });

            app.MapPost("/App_CMS/services/Game.asmx/RegisterGamePlay", async (HttpRequest request) =>
            {
                IFormCollection form = await ReadForm(request);
                lock (plays)
                {
                    plays.Add(new Play(form["username"].ToString(), form["gamePageID"].ToString(), form["instanceID"].ToString()));
                }
                return Results.Content("<ok/>", "text/xml");
            });

            return app;
        }
        #endregion // Public Methods

        #region Private Methods
        /// <summary>
        /// Reads the posted form; a request without one reads as an empty form.
        /// </summary>
        private static async Task<IFormCollection> ReadForm(HttpRequest request)
        {
            return request.HasFormContentType ? await request.ReadFormAsync() : FormCollection.Empty;
        }

        /// <summary>
        /// The game page and level's scores as &lt;s user="" date="" score=""/&gt; elements inside
        /// &lt;scores&gt;, highest score first (equal scores in the order they came).
        /// </summary>
        private static IResult List(List<Entry> scores, string gamePageID, string level)
        {
            XElement root = new XElement("scores",
                scores.Where(s => s.GamePageID == gamePageID && s.Level == level)
                      .OrderByDescending(s => s.Score)
                      .Select(s => new XElement("s",
                          new XAttribute("user", s.Username),
                          new XAttribute("date", s.Date),
                          new XAttribute("score", s.Score))));
            return Results.Content(root.ToString(SaveOptions.DisableFormatting), "text/xml");
        }
        #endregion // Private Methods
    }
}
