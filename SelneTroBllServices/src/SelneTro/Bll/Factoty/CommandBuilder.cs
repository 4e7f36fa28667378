/*
 * Turns engine commands into the text sent to the engine. Each call makes a fresh JsonModelBase,
 * fills its Action list and returns its ToString(). BuildCommand wraps a single command and its
 * content, and BuildMultActionCommand puts prepared actions into one message.
 */
using SelneTro.Models;
using SelneTro.Models.Interfaces;
using SelneTro.Models.JsonModels;
using System.Collections.Generic;

namespace SelneTro.Bll.Factoty
{
    /// <summary>
    /// Builds the engine command text {ID, Action:[{Command, Content}]}.
    /// </summary>
    public static class CommandBuilder
    {
        public static string BuildCommand(MovieCommand command, object content)
        {
            JsonModelBase model = new JsonModelBase();
            model.Action.Add(new JsonActionBase(command, content));
            return model.ToString();
        }

        public static string BuildMultActionCommand(List<IAction> actions)
        {
            JsonModelBase model = new JsonModelBase();
            // A null list still gives a model with an empty Action list rather than an exception.
            if (actions != null)
                model.Action.AddRange(actions);
            return model.ToString();
        }
    }
}
