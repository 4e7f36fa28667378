/*
 * Builds one JsonModelBase message with four actions, each a command name paired with a content
 * object. It serializes the message through ToString and parses the text back with Json.NET. The
 * assertions pin the wire shape: the message ID, and the command names in the order they were
 * added, whether each was given as a MovieCommand value or a plain string. They also pin which
 * content members appear, including the number form of the track type and the name of the moved
 * clip's new position.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using SelneTro.Models;
using SelneTro.Models.JsonModels;
using SelneTro.Models.Model.EnumType;
using Xunit;

namespace WelteTra.Tests.Models
{
    public class EngineCommandTests
    {
        [Fact]
        public void CommandTextCarriesTheCommandNamesAndOnlyTheDataMembersOfTheirContent()
        {
            var clip = new AddClipContent
            {
                In = "0",
                Out = "99",
                TrackID = "Track0",
                Index = 2,
                MltService = "avformat",
                Resource = "a.mp4",
                RawModel = new MaterialModel { DisplayName = "a" },
                Start = 5
            };
            var filter = new AddFilterContent { Index = 1, Title = "piceq" };
            filter.Property.Add("brightness", "0.5");
            var transition = new AddTransitionContent { TrackType = TransitionCategory.BOTTOM, Title = "composite" };
            var alter = new AlterMultiClipContent { Index = 3, IndexOld = 1 };
            var message = new JsonModelBase();
            message.Action.Add(new JsonActionBase(MovieCommand.ADD_CLIP, clip));
            message.Action.Add(new JsonActionBase(MovieCommand.ADD_FILTER, filter));
            // A plain string command name must reach the text the same way as the enum values do.
            message.Action.Add(new JsonActionBase("ADD_TRANSITION", transition));
            message.Action.Add(new JsonActionBase(MovieCommand.ALTER_COMPOSE_CLIP, alter));

            // Parsing the text back, rather than comparing strings, keeps the checks free of
            // member order and whitespace.
            var json = JObject.Parse(message.ToString());

            Assert.Equal(message.ID, (string)json["ID"]);
            var actions = json["Action"];
            Assert.Equal(new[] { "ADD_CLIP", "ADD_FILTER", "ADD_TRANSITION", "ALTER_COMPOSE_CLIP" }, actions.Select(a => (string)a["Command"]));
            var content = (JObject)actions[0]["Content"];
            // clip.ID is never set here, so the value the content object holds on its own must
            // reach the text unchanged.
            Assert.Equal(clip.ID, (string)content["ID"]);
            Assert.Equal("99", (string)content["Out"]);
            // Index stays a number in the text, not a string like In and Out.
            Assert.Equal(2, (int)content["Index"]);
            Assert.Equal("avformat", (string)content["MltService"]);
            // Client-side members stay out of the text.
            Assert.Null(content["RawModel"]);
            // EffectIds and BeginTime are never set in this test, yet they must be absent as well.
            Assert.Null(content["EffectIds"]);
            Assert.Null(content["Start"]);
            Assert.Null(content["BeginTime"]);
            // Effect parameters go as an object, the track type as a number.
            Assert.Equal("0.5", (string)actions[1]["Content"]["Property"]["brightness"]);
            Assert.Equal((int)TransitionCategory.BOTTOM, (int)actions[2]["Content"]["TrackType"]);
            // A moved composite clip names its new place IndexNew.
            Assert.Equal(3, (int)actions[3]["Content"]["IndexNew"]);
            Assert.Equal(1, (int)actions[3]["Content"]["IndexOld"]);
            Assert.Null(actions[3]["Content"]["Index"]);
        }
    }
}
