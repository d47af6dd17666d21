/*
 * Owns a list of triggers and one global user-activity hook they share, and republishes the
 * triggers' show, hide and number events as its own. Adding a trigger to Triggers, directly or
 * through ReadXml, hands it the hook and this manager and subscribes relay handlers that keep the
 * trigger as sender. Start starts the hook and then each trigger; Stop stops only the hook. The
 * trigger list round-trips through XML with each trigger's concrete type recorded, and a static
 * assembly resolver lets those types come from plugin assemblies.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.IO;

namespace GlobalTriggers
{
    [Serializable()]
    public class TriggerManager : Component, IXmlSerializable
    {
        private GlobalHooking.Net.UserActivityHook m_oHook;
        private IContainer components = null;

        public TriggerManager()
            : base()
        {
            // The hook exists before the list, so ListChanged can hand it to every trigger added
            // later.
            m_oHook = new GlobalHooking.Net.UserActivityHook();
            InitializeComponent();
            m_lTriggers = new BindingList<TriggerBase>();
            m_lTriggers.RaiseListChangedEvents = true;
            // Subscribed before any trigger can be added, so triggers added through ReadXml or
            // Triggers are wired as they arrive.
            m_lTriggers.ListChanged += new ListChangedEventHandler(m_lTriggers_ListChanged);

            // The relay delegates are created once, and the same instances are attached to every
            // trigger.
            m_hShowHandler = new EventHandler(OnShow);
            m_hHideHandler = new EventHandler(OnHide);
            m_hShowNumbersHandler = new EventHandler(OnShowNumbers);
            m_hHideNumbersHandler = new EventHandler(OnHideNumbers);
            m_hFocusNumberHandler = new EventHandler<NumberEventArgs>(OnFocusNumber);
            m_hSelectNumberHandler = new EventHandler<NumberEventArgs>(OnSelectNumber);
        }

        private void InitializeComponent()
        {
        }

        /// <summary>
        /// Each relay forwards the trigger's sender and arguments unchanged, and drops the event
        /// when nobody listens to the manager.
        /// </summary>
        private void OnShow(object sender, EventArgs args)
        {
            if (Show != null)
            {
                Show(sender, args);
            }
        }
        private void OnShowNumbers(object sender, EventArgs args)
        {
            if (ShowNumbers != null)
            {
                ShowNumbers(sender, args);
            }
        }
        private void OnHide(object sender, EventArgs args)
        {
            if (Hide != null)
            {
                Hide(sender, args);
            }
        }
        private void OnHideNumbers(object sender, EventArgs args)
        {
            if (HideNumbers != null)
            {
                HideNumbers(sender, args);
            }
        }
        private void OnFocusNumber(object sender, NumberEventArgs args)
        {
            if (FocusNumber != null)
            {
                FocusNumber(sender, args);
            }
        }
        private void OnSelectNumber(object sender, NumberEventArgs args)
        {
            if (SelectNumber != null)
            {
                SelectNumber(sender, args);
            }
        }

        private EventHandler m_hShowHandler;
        private EventHandler m_hHideHandler;
        private EventHandler m_hShowNumbersHandler;
        private EventHandler m_hHideNumbersHandler;
        private EventHandler<NumberEventArgs> m_hFocusNumberHandler;
        private EventHandler<NumberEventArgs> m_hSelectNumberHandler;
        private BindingList<TriggerBase> m_lTriggers;

        /// <summary>
        /// Reacts only to additions. The item at NewIndex is the one just inserted, so each trigger
        /// is wired at the moment it is added.
        /// </summary>
        void m_lTriggers_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemAdded)
            {
                m_lTriggers[e.NewIndex].Hook = m_oHook;
                m_lTriggers[e.NewIndex].Manager = this;
                m_lTriggers[e.NewIndex].Show += m_hShowHandler;
                m_lTriggers[e.NewIndex].Hide += m_hHideHandler;
                m_lTriggers[e.NewIndex].ShowNumbers += m_hShowNumbersHandler;
                m_lTriggers[e.NewIndex].HideNumbers += m_hHideNumbersHandler;
                m_lTriggers[e.NewIndex].FocusNumber += m_hFocusNumberHandler;
                m_lTriggers[e.NewIndex].SelectNumber += m_hSelectNumberHandler;
            }
        }

        public TriggerManager(IContainer container)
            : this()
        {
            // The container then holds this manager and disposes it along with its other
            // components.
            container.Add(this);
        }
        public void Start()
        {
            // The shared hook is started before any trigger's Start runs.
            m_oHook.Start();
            foreach (TriggerBase trigger in m_lTriggers)
            {
                trigger.Start();
            }
        }
        public void Stop()
        {
            m_oHook.Stop();
        }

        /// <summary>
        /// Typed as IList but backed by the BindingList, so Add through this property runs the
        /// wiring in ListChanged.
        /// </summary>
        public IList<TriggerBase> Triggers
        {
            get
            {
                return m_lTriggers;
            }
        }
        public event EventHandler Show;
        public event EventHandler Hide;

        public event EventHandler ShowNumbers;
        public event EventHandler HideNumbers;
        public event EventHandler<NumberEventArgs> FocusNumber;
        public event EventHandler<NumberEventArgs> SelectNumber;

        static TriggerManager()
        {
            // Registered once per AppDomain before the first manager is built, so Type.GetType in
            // ReadXml can find trigger types in plugin assemblies.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }

        static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Keeps the simple name, e.g. "Foo, Version=..., Culture=..." or "Foo" gives "Foo".
            string strAssemblyName = new System.Reflection.AssemblyName(args.Name).Name;
            string strPath;
            // Looks in the plugins folder under the current working directory, not the
            // executable's folder, and tries a .dll before an .exe of the same name.
            if (File.Exists(strPath = Path.Combine(Path.Combine(Environment.CurrentDirectory, "plugins"), strAssemblyName + ".dll")))
            {
                return System.Reflection.Assembly.LoadFile(strPath);
            }
            if (File.Exists(strPath = Path.Combine(Path.Combine(Environment.CurrentDirectory, "plugins"), strAssemblyName + ".exe")))
            {
                return System.Reflection.Assembly.LoadFile(strPath);
            }
            // Not a plug-in: null lets the load that triggered it fail or fall back as usual.
            return null;
        }

        #region IXmlSerializable Membres

        public XmlSchema GetSchema()
        {
            // Null is the usual IXmlSerializable answer when no schema is supplied.
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Walks nodes until the end tag of Triggers, building one trigger for each Trigger
            // element from the type named in its attribute.
            while (reader.Read())
            {
                bool bReturn = false;
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            if (reader.Name == "Trigger")
                            {
                                // The type attribute holds the assembly-qualified name written by
                                // WriteXml; if it cannot be resolved, Type.GetType returns null
                                // and the XmlSerializer constructor throws.
                                reader.MoveToAttribute("type");
                                Type triggertype = Type.GetType(reader.Value);
                                // Returns to the element; one Read then steps onto its content,
                                // the serialized trigger, which Deserialize consumes.
                                reader.MoveToElement();
                                reader.Read();
                                XmlSerializer xs = new XmlSerializer(triggertype);
                                TriggerBase Newtrigger = xs.Deserialize(reader) as TriggerBase;
                                // Adding raises ListChanged, which wires the new trigger to the
                                // hook and the relays.
                                m_lTriggers.Add(Newtrigger);
                            }
                            
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == "Triggers")
                        {
                            // Moves past the end tag so the calling reader continues after this
                            // element.
                            reader.Read();
                            bReturn = true;
                        }
                        break;
                }
                if (bReturn)
                    return;
            }
        }

        /// <summary>
        /// Writes a Triggers element with one Trigger child per trigger, each holding its type name
        /// and its XmlSerializer output.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Triggers");
            XmlSerializerNamespaces xn = new XmlSerializerNamespaces();
            // An empty prefix mapped to the empty namespace keeps the serializer from adding its
            // default xsi and xsd namespace declarations.
            xn.Add("", "");
            foreach (TriggerBase trig in m_lTriggers)
            {

                writer.WriteStartElement("Trigger");
                // The runtime type's assembly-qualified name lets ReadXml rebuild the concrete
                // subtype rather than TriggerBase.
                writer.WriteAttributeString("type", trig.GetType().AssemblyQualifiedName);

                XmlSerializer xs = new XmlSerializer(trig.GetType());
                xs.Serialize(writer, trig, xn);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        #endregion

        /// <summary>
        /// The manager only stores ExposeState, WindowCount and FocusedWindow; nothing in this
        /// class reads or changes them.
        /// </summary>
        private ExposeState m_oExposeState;
        public ExposeState ExposeState
        {
            get
            {
                return m_oExposeState;
            }
            set
            {
                m_oExposeState = value;
            }
        }
        private int m_WindowCount;
        public int WindowCount
        {
            get
            {
                return m_WindowCount;
            }
            set
            {
                m_WindowCount = value;
            }
        }
        /// <summary>
        /// Starts at -1 rather than 0 until a value is assigned.
        /// </summary>
        private int m_nFocusedWindow = -1;
        public int FocusedWindow
        {
            get
            {
                return m_nFocusedWindow;
            }
            set
            {
                m_nFocusedWindow = value;
            }
        }

        /// <summary>
        /// Triggers are disposed only when disposing is true, and base.Dispose runs last in both
        /// cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                foreach (TriggerBase trigger in m_lTriggers)
                {
                    trigger.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
