using System;
using System.Resources;
using System.Globalization;
using System.Collections.Generic;

namespace EbnfVisualizer
{
    /// <summary>
    /// Encapsulates a text string using dynamic resources and format text.
    /// </summary>
    /// <remarks>
    /// This helps to internationalize a program by removing hard-coded text.
    /// Using this class also helps reduce the amount of code needed to use
    /// resources for internationalizing a program.
    /// 
    /// The text is looked up by its resource name, and optional format
    /// arguments are applied to it. The appearance of any string is
    /// determined by the resources file for the current culture.
    /// </remarks>
    [Serializable]
    public class Message
    {
        // Instance Fields

        private string name;

        /// <summary>
        /// The resource manager is not serialized. After deserialization RM rebuilds one from the
        /// stored type t through the shared cache.
        /// </summary>
        [NonSerialized]
        private ResourceManager rm;

        private object[] array;

        private Type t;

        // NOTE: Explicit default constructor only used when deserializing.
        private Message()
        {
            // Some code analysis tools will warn, that name isn't assigned.
        }

        /// <summary>
        /// Create a Message for the given resource name and format arguments.
        /// </summary>
        /// <param name="name">The resource key name (or format string).</param>
        /// <param name="type">The resource manager base type.</param>
        /// <param name="resourceManager">The resource manager instance.</param>
        /// <param name="array">An object array of format arguments (or null).</param>
        public Message(string name, Type type, ResourceManager resourceManager, object[] array)
        {
            // The array is stored as passed, and ToString uses it directly as the format
            // arguments.
            this.name = name;
            this.rm = resourceManager;
            this.array = array;
            this.t = type;
        }

        /// <summary>
        /// Convert a Message to its text string.
        /// </summary>
        /// <param name="message">The message to convert.</param>
        public static implicit operator string(Message message)
        {
            // A null Message throws NullReferenceException here rather than converting to null.
            return message.ToString();
        }

        /// <summary>
        /// Convert UTF message item to string text.
        /// </summary>
        /// <returns>The text string for this message item.</returns>
        public override string ToString()
        {
            // Get raw message text string using current culture.
            string stringMessage = RM.GetString(Name, CultureInfo.CurrentUICulture);

            // Get format arguments.
            object[] args = Params;

            // Return message if no format arguments.
            if (args == null)
                return stringMessage;

            // Lookup uses CurrentUICulture for the language, while formatting uses CurrentCulture
            // for numbers and dates.
            return String.Format(CultureInfo.CurrentCulture, stringMessage, args);
        }

        /// <summary>
        /// Shared by all messages, so each resource base type creates its ResourceManager once.
        /// </summary>
        static Dictionary<Type, ResourceManager> resourceManagers = new Dictionary<Type, ResourceManager>();

        // Instance Properties

        internal string Name
        {
            get
            {
                return name;
            }
        }

        internal object[] Params
        {
            get
            {
                return array;
            }
        }

        /// <summary>
        /// The acccessor for assigning Resource manager instances.
        /// </summary>
        public ResourceManager RM
        {
            get
            {
                if (rm != null)
                    return rm;
                // A cache hit also stores the manager in rm, so later calls return it directly.
                if (resourceManagers.TryGetValue(t, out rm))
                    return rm;
                resourceManagers.Add(t, rm = new ResourceManager(t));
                return rm;
            }
        }
    }
}
