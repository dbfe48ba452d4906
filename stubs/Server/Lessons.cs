// Stands in for the lesson files that the school app downloads (LessonDownloader): the lesson list, each lesson's
// script in code page 1251 and its clips, served from the Lessons folder that ships beside the program.
namespace Server
{
    static class Lessons
    {
        static readonly string Root = Path.Combine(AppContext.BaseDirectory, "Lessons");

        /// <summary>A file of the Lessons folder by its path; the app's language folder in front is dropped by Route's retry.</summary>
        public static Reply Handle(Req req, string path)
        {
            var file = Path.Combine(Root, Uri.UnescapeDataString(path));
            if (req.Method != "GET" || !File.Exists(file))
                return null;
            return new Reply { ContentType = "application/octet-stream", Bytes = File.ReadAllBytes(file) };
        }
    }
}
