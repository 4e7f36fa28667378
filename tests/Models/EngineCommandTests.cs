using System.Collections.Generic;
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
        public void CommandTextCarriesTheCommandNameAndOnlyTheDataMembersOfItsContent()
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
            var message = new JsonModelBase();
            message.Action.Add(new JsonActionBase(MovieCommand.ADD_CLIP, clip));

            var json = JObject.Parse(message.ToString());

            Assert.Equal(message.ID, (string)json["ID"]);
            var action = (JObject)json["Action"].Single();
            Assert.Equal("ADD_CLIP", (string)action["Command"]);
            var content = (JObject)action["Content"];
            Assert.Equal(clip.ID, (string)content["ID"]);
            Assert.Equal("99", (string)content["Out"]);
            Assert.Equal(2, (int)content["Index"]);
            Assert.Equal("avformat", (string)content["MltService"]);
            // Client-side members stay out of the text.
            Assert.Null(content["RawModel"]);
            Assert.Null(content["EffectIds"]);
            Assert.Null(content["Start"]);
            Assert.Null(content["BeginTime"]);
        }

        [Fact]
        public void FilterPropertiesGoAsAnObjectAndTheTrackTypeAsANumber()
        {
            var filter = new AddFilterContent { Index = 1, Title = "piceq" };
            filter.Property.Add("brightness", "0.5");
            var transition = new AddTransitionContent { TrackType = TransitionCategory.BOTTOM, Title = "composite" };
            var message = new JsonModelBase();
            message.Action.Add(new JsonActionBase(MovieCommand.ADD_FILTER, filter));
            message.Action.Add(new JsonActionBase("ADD_TRANSITION", transition));

            var actions = JObject.Parse(message.ToString())["Action"];

            Assert.Equal("0.5", (string)actions[0]["Content"]["Property"]["brightness"]);
            Assert.Equal("ADD_TRANSITION", (string)actions[1]["Command"]);
            Assert.Equal((int)TransitionCategory.BOTTOM, (int)actions[1]["Content"]["TrackType"]);
        }

        [Fact]
        public void AlteredCompositeClipSendsItsNewIndexAsIndexNew()
        {
            var alter = new AlterMultiClipContent { Index = 3, IndexOld = 1 };
            var message = new JsonModelBase();
            message.Action.Add(new JsonActionBase(MovieCommand.ALTER_COMPOSE_CLIP, alter));

            var content = JObject.Parse(message.ToString())["Action"][0]["Content"];

            Assert.Equal(3, (int)content["IndexNew"]);
            Assert.Equal(1, (int)content["IndexOld"]);
            Assert.Null(content["Index"]);
        }
    }
}
