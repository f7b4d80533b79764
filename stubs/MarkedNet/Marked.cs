// Stand-in for the MarkedNet package, which is not served here: the members the program calls,
// handing on to Markdig with the GitHub flavour Marked uses by default (pipe tables,
// strikethrough, bare links). Markdig closes void elements the XHTML way ("<br />"), which is
// what XHtml = true asks for.
using Markdig;

namespace MarkedNet
{
    public class Options
    {
        public bool XHtml { get; set; }
    }

    public class Marked
    {
        private readonly MarkdownPipeline pipeline;

        public Marked(Options options)
        {
            pipeline = new MarkdownPipelineBuilder()
                .UsePipeTables()
                .UseEmphasisExtras(Markdig.Extensions.EmphasisExtras.EmphasisExtraOptions.Strikethrough)
                .UseAutoLinks()
                .Build();
        }

        public string Parse(string markdown)
        {
            return Markdown.ToHtml(markdown, pipeline);
        }
    }
}
