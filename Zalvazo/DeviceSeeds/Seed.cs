using System;
using BraveRia;
using BraveRia.Schema.SD;

namespace Zalvazo.DeviceSeeds
{
    /// <summary>
    /// One device type, read from its seed file: its Guid (also its skin id and the balias its
    /// devices report), its name, the plug-in that shows its views, its built-in commands and its
    /// controller template.
    /// </summary>
    [CLSCompliant(false)]
    public class Seed
    {
        private readonly DeviceSeed m_node;

        public Seed(DeviceSeed node)
        {
            m_node = node;
        }

        public Guid Guid { get { return m_node.Guid; } }

        /// <summary>
        /// File name of the plug-in DLL, in the program's folder.
        /// </summary>
        public string Plugin { get { return m_node.Plugin; } }

        public CommandList CommandList
        {
            get { return m_node.FindChild(CommandList.StaticTag) as CommandList; }
        }

        internal Controller Template
        {
            get { return m_node.FindChild(Controller.StaticTag) as Controller; }
        }

        /// <summary>
        /// The profile's controller of this device type. One that is missing is copied from the
        /// template, not marked for saving; one read from a file gets the template's controls
        /// and shifts where it has none.
        /// </summary>
        public Controller AddTo(Profile profile)
        {
            Controllers controllers = profile.FindChild(Controllers.StaticTag) as Controllers;
            if (controllers == null)
            {
                controllers = Controllers.CreateNode(profile);
            }
            Controller template = Template;
            Controller controller = controllers.FindController(Guid);
            if (controller == null)
            {
                return (Controller)template.CloneNoSave(controllers);
            }
            foreach (string tag in new string[] { ControlList.StaticTag, ShiftList.StaticTag })
            {
                Base part = template.FindChild(tag);
                if (controller.FindChild(tag) == null && part != null)
                {
                    part.CloneNoSave(controller);
                }
            }
            return controller;
        }

        public override string ToString()
        {
            return m_node.Name;
        }
    }
}
