// The host's part (the WPF shell is not in this repository): it starts the editing side as the shell
// does and runs one editing session; the steps that need WPF at run time are left to the Windows host
// (README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SelleVan.AssetsManager;
using SelleVan.Common;
using SelleVan.Editing;
using SelleVan.Editing.Interface;
using SelleVan.Movie.Interface;
using SelleVan.MovieOption;
using SelleVan.MovieOption.Interface;
using SelleVan.Stubs.Host;
using SelleVan.Utilities;
using SelleVan.Utilities.ExternalFunction;
using SelleVan.Utilities.UndoRedo;

namespace SelleVan.Example
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: SelleVan.Example.exe <subtitles.srt>");
                return 1;
            }

            // The host's external functions, then the editing side: its configuration and manager
            // (EditingSolution), the editing engine and the effect packages.
            Router.ExternalFunctionManager = new HostExternalFunctionManager();
            EditingManager manager = EditingSolution.Manager;
            manager.InitializeEditingEngine();
            manager.InitEffect();

            // A title and its movie. EditingLoader.PreLoad/LoadAsync need WPF (each movie gets an asset
            // Library, the load ends on Application.Current's dispatcher): the title is made of the
            // same parts as PreLoad and CreateAdvMovie make them, without the Library.
            string name = Path.GetFileNameWithoutExtension(args[0]);
            var title = new EditTitle();
            title.ActiveMode = MovieMode.AdvancedMode;
            title.ProjectOption = new TitleOptions { MovieName = name };
            title.AdvMovie = NewEditItem(name);
            title.EasyMovie = NewEditItem(name);
            title.TemplateMovie = NewEditItem(name);
            manager.SetCurrentTitle(title);
            var movie = new Timeline(MovieMode.AdvancedMode, title.AdvMovie.EditId);
            title.AdvMovie.Movie = movie;
            movie.Initialize();
            manager.SetEditingStatus(EditingStatus.IsInEditing);
            History history = title.AdvMovie.History;
            double fps = title.AdvMovie.Setting.FrameRate.DoubleValue;
            Console.WriteLine("Title {0} \"{1}\": {2}", title.TitleId, name, title.AdvMovie.Setting);

            // The subtitles of the SRT file (their text items need the subtitle effect's asset: WPF).
            List<SrtSubtitleEntry> subtitles = SrtSubtitleParser.ParseFile(args[0]);
            foreach (SrtSubtitleEntry subtitle in subtitles)
                Console.WriteLine("Subtitle {0:hh\\:mm\\:ss\\.fff}-{1:hh\\:mm\\:ss\\.fff} {2}", subtitle.StartTime, subtitle.EndTime, subtitle.Text.Replace(Environment.NewLine, " / "));

            // A video effect over the first ten seconds (clips, texts and transitions need their
            // assets: WPF), a chapter in its middle, and the chapter undone and redone.
            long length = RefTime.DurationToFrameCount(10 * RefTime.ONESECOND, fps);
            history.Start("Add effect");
            movie.EffectTrack.Insert(new EffectItem(null, EffectGuids.BlackAndWhite70sFilm, 0, length, fps), TrackOperateMode.Overwrite);
            history.Commit();
            history.Start("Add chapter");
            movie.ChapterManager.Add(new Chapter(string.Empty, length / 2, movie.ChapterManager));
            history.Commit();
            history.Undo();
            Console.WriteLine("Undo: {0} chapter(s)", movie.ChapterManager.ReadOnlyChapters.Count);
            history.Redo();
            Console.WriteLine("Redo: {0} chapter(s)", movie.ChapterManager.ReadOnlyChapters.Count);
            foreach (Track track in movie.ReadOnlyTracks)
            {
                Console.WriteLine("Track {0}: {1}", track.Name, string.Join(", ", track.ReadOnlyItems.Select(i =>
                    string.Format("{0} {1}-{2}", i.GetType().Name, Time(i.StartTime, fps), Time(i.StartTime + i.Duration, fps)))));
            }
            foreach (Chapter chapter in movie.ChapterManager.ReadOnlyChapters)
                Console.WriteLine("Chapter at {0} {1}", Time(chapter.Position, fps), chapter.Name);

            // Save the title (the NV stream needs WPF: its project classes hold WPF colours) and keep
            // it in a folder, as the shell keeps it in its project.
            var saved = new TitleLoadInfo();
            manager.Saver.SaveTitle(title.TitleId, ref saved);
            string folder = Path.Combine(Path.GetTempPath(), "SelleVan.Example");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, name + ".title.xml");
            new XElement("Title",
                new XAttribute("Name", saved.Options.MovieName),
                new XAttribute("ViewMode", saved.ViewMode),
                new XElement("NVStream", saved.NVStream),
                new XElement("NEEStream", saved.NEEStream),
                saved.Chapters.Select(c => new XElement("Chapter", new XAttribute("Name", c.Name), new XAttribute("Position", c.Position)))).Save(file);
            Console.WriteLine("Saved to {0}: NV stream {1} characters, NEE stream {2} characters, {3} chapter(s)",
                file, saved.NVStream.Length, saved.NEEStream.Length, saved.Chapters.Count);

            // Open it again: the title the shell would hand to EditingLoader.PreLoad, with the movie
            // settings PreLoad reads from the NEE stream (rebuilding the movie needs WPF, as above).
            XElement element = XElement.Load(file);
            var reopened = new TitleLoadInfo
            {
                Options = new TitleOptions { MovieName = (string)element.Attribute("Name") },
                ViewMode = (TitleViewMode)Enum.Parse(typeof(TitleViewMode), (string)element.Attribute("ViewMode")),
                NVStream = (string)element.Element("NVStream"),
                NEEStream = (string)element.Element("NEEStream"),
                Chapters = element.Elements("Chapter").Select(c => new TitleChapter { Name = (string)c.Attribute("Name"), Position = (long)c.Attribute("Position") }).ToList()
            };
            var setting = new MovieSetting();
            setting.FromNeeXMLString(reopened.NEEStream);
            Console.WriteLine("Reopened \"{0}\" ({1} view): {2}", reopened.Options.MovieName, reopened.ViewMode, setting);
            foreach (TitleChapter chapter in reopened.Chapters)
                Console.WriteLine("Chapter at {0:hh\\:mm\\:ss\\.fff} {1}", TimeSpan.FromTicks(chapter.Position), chapter.Name);
            return 0;
        }

        /// <summary>
        /// An edit item as EditingLoader.PreLoad makes it: its own undo history and settings.
        /// </summary>
        private static EditItem NewEditItem(string name)
        {
            var item = new EditItem();
            item.History = new History(Guid.NewGuid().ToString());
            item.History.MaxSize = 50;
            item.Setting = new MovieSetting(new MovieSetting { MovieName = name });
            return item;
        }

        private static string Time(long frames, double fps)
        {
            return TimeSpan.FromTicks(RefTime.FrameCountToDuration(frames, fps)).ToString(@"hh\:mm\:ss\.fff", CultureInfo.InvariantCulture);
        }
    }
}
