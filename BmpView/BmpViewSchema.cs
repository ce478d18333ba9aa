/*
 * Provides the schema for BmpView's node tree: one shared QuickerSchema, built from a
 * ValidatorInContext that names this assembly and the resource name Schema_BmpView.pr0, plus one
 * small node class per element tag. The schema is given RegisterNodes as a callback, and
 * RegisterNodes binds each tag string to the static CreateNode factory of the matching class.
 * Every node class returns the same string from StaticTag and Tag. The classes that carry data
 * pass each field by ref to the stream in Persist, with a default of 0 or the empty string.
 */
using System;

using BraveRia;
using BraveRia.Schema.SD;


namespace BmpView
{
  using Base = BraveRia.Base;
  using BraveRia.Schema;
  using BraveRia.Validator;

  /// <summary>
  /// Static holder for the shared schema; the private constructor below keeps it from being
  /// instantiated, so callers reach the schema only through Instance.
  /// </summary>
  [System.CLSCompliant(false)]
  public sealed class BmpViewSchema
  {
    /// <summary>
    /// Built once by the static initializer and shared by every caller of Instance; RegisterNodes
    /// is handed over as a RegisterNodeHandler delegate rather than called here.
    /// </summary>
    static readonly QuickerSchema s = new QuickerSchema(new ValidatorInContext(System.Reflection.Assembly.GetExecutingAssembly(),"Schema_BmpView.pr0"), new RegisterNodeHandler(RegisterNodes));

    BmpViewSchema()
    {
    }

    /// <summary>
    /// Exposes the shared QuickerSchema only through the ISchema interface.
    /// </summary>
    public static BraveRia.ISchema Instance
    {
      get {return s;}
    }

    /// <summary>
    /// A node class left out of this list is not registered by any code here. Reading each
    /// StaticTag first runs that class's static field initializers, so s_tag is already set when it
    /// is registered.
    /// </summary>
    static void RegisterNodes(QuickerSchema sc)
    {
      sc.Register(Controller.StaticTag, new CreateHandler(Controller.CreateNode));
      sc.Register(Controls.StaticTag, new CreateHandler(Controls.CreateNode));
      sc.Register(HidButton.StaticTag, new CreateHandler(HidButton.CreateNode));
      sc.Register(ActiveGraphics.StaticTag, new CreateHandler(ActiveGraphics.CreateNode));
      sc.Register(ActivePos.StaticTag, new CreateHandler(ActivePos.CreateNode));
      sc.Register(ActiveSize.StaticTag, new CreateHandler(ActiveSize.CreateNode));
      sc.Register(ActiveFromPos.StaticTag, new CreateHandler(ActiveFromPos.CreateNode));
      sc.Register(HidAxis.StaticTag, new CreateHandler(HidAxis.CreateNode));
      sc.Register(HidGroupedControl.StaticTag, new CreateHandler(HidGroupedControl.CreateNode));
      sc.Register(Images.StaticTag, new CreateHandler(Images.CreateNode));
      sc.Register(StaticImage.StaticTag, new CreateHandler(StaticImage.CreateNode));
      sc.Register(ActiveImage.StaticTag, new CreateHandler(ActiveImage.CreateNode));
      sc.Register(ChangeView.StaticTag, new CreateHandler(ChangeView.CreateNode));
      sc.Register(ViewButton.StaticTag, new CreateHandler(ViewButton.CreateNode));
      sc.Register(Id.StaticTag, new CreateHandler(Id.CreateNode));
      sc.Register(Default.StaticTag, new CreateHandler(Default.CreateNode));
      sc.Register(Over.StaticTag, new CreateHandler(Over.CreateNode));
      sc.Register(Pressed.StaticTag, new CreateHandler(Pressed.CreateNode));
      sc.Register(Anchor.StaticTag, new CreateHandler(Anchor.CreateNode));
    }
  }

  /// <summary>
  /// Structural node for the "controller" element; it has no fields and no Persist override, so it
  /// stores no attributes of its own.
  /// </summary>
  [System.CLSCompliant(false)]
  public sealed class Controller : Base
  {
    static string s_tag = "controller";

    public Controller(Base parent) : base(parent)
    {
    }

    /// <summary>
    /// Factory passed to RegisterNodes as a CreateHandler; it takes the parent and returns the new
    /// node under it.
    /// </summary>
    public static Controller CreateNode(Base parent)
    {
      return new Controller(parent);
    }

    /// <summary>
    /// Static form of the tag, usable at registration time before any instance exists.
    /// </summary>
    public static string StaticTag
    {
      get {return s_tag;}
    }

    /// <summary>
    /// Instance form of the same string, so code holding only a Base can read the tag.
    /// </summary>
    public override string Tag
    {
      get {return s_tag;}
    }
  }

  /// <summary>
  /// Attribute-less node for the "controls" element, built the same way as Controller.
  /// </summary>
  [System.CLSCompliant(false)]
  public sealed class Controls : Base
  {
    static string s_tag = "controls";

    public Controls(Base parent) : base(parent)
    {
    }

    public static Controls CreateNode(Base parent)
    {
      return new Controls(parent);
    }

    public static string StaticTag
    {
      get {return s_tag;}
    }

    public override string Tag
    {
      get {return s_tag;}
    }
  }

  /// <summary>
  /// Attribute-less node for the "images" element, built the same way as Controller.
  /// </summary>
  [System.CLSCompliant(false)]
  public sealed class Images : Base
  {
    static string s_tag = "images";

    public Images(Base parent) : base(parent)
    {
    }

    public static Images CreateNode(Base parent)
    {
      return new Images(parent);
    }

    public static string StaticTag
    {
      get {return s_tag;}
    }

    public override string Tag
    {
      get {return s_tag;}
    }
  }

  /// <summary>
  /// Node for a "button" element that carries one unsigned number, Hid.
  /// </summary>
  [System.CLSCompliant(false)]
  public sealed class HidButton : Base
  {
    /// <summary>
    /// Only written through the ref passed in Persist; until then it keeps its initial 0.
    /// </summary>
    uint iHid;
    static string s_tag = "button";

    public HidButton(Base parent) : base(parent)
    {
    }

    public static HidButton CreateNode(Base parent)
    {
      return new HidButton(parent);
    }

    public static string StaticTag
    {
      get {return s_tag;}
    }

    public override string Tag
    {
      get {return s_tag;}
    }

    /// <summary>
    /// Read-only view of iHid; with no setter, the value changes only through Persist.
    /// </summary>
    public uint Hid
    {
      get {return iHid;}
    }

    /// <summary>
    /// The attribute key is the tag itself, so "button" names both the element and its Hid value,
    /// with 0 as the default.
    /// </summary>
    protected override void Persist(IPersistAttributes stream, IMsgSink msgSink)
    {
      stream.Persist(this, s_tag, ref iHid, 0);
    }
  }

  /// <summary>
  /// Node for an "axis" element with three unsigned values: Hid, DeadZone and Default.
  /// </summary>
  [System.CLSCompliant(false)]
  public sealed class HidAxis : Base
  {
    uint iHid;
    uint iDeadzone;
    uint iDefault;
    static string s_tag = "axis";

    public HidAxis(Base parent) : base(parent)
    {
    }

    public static HidAxis CreateNode(Base parent)
    {
      return new HidAxis(parent);
    }

    public static string StaticTag
    {
      get {return s_tag;}
    }

    public override string Tag
    {
      get {return s_tag;}
    }

    public uint Hid
    {
      get {return iHid;}
    }

    public uint DeadZone
    {
      get {return iDeadzone;}
    }

    public uint Default
    {
      get {return iDefault;}
    }

    /// <summary>
    /// Hid is keyed by the tag "axis", and the other two by "deadzone" and "default"; each of the
    /// three defaults to 0.
    /// </summary>
    protected override void Persist(IPersistAttributes stream, IMsgSink msgSink)
    {
      stream.Persist(this, s_tag, ref iHid, 0);
      stream.Persist(this, "deadzone", ref iDeadzone, 0);
      stream.Persist(this, "default", ref iDefault, 0);
    }
  }

  /// <summary>
  /// Node for a "groupedcontrol" element; it carries one unsigned Hid, like HidButton.
  /// </summary>
  [System.CLSCompliant(false)]
  public sealed class HidGroupedControl : Base
  {
    uint iHid;
    static string s_tag = "groupedcontrol";

    public HidGroupedControl(Base parent) : base(parent)
    {
    }

    public static HidGroupedControl CreateNode(Base parent)
    {
      return new HidGroupedControl(parent);
    }

    public static string StaticTag
    {
      get {return s_tag;}
    }

    public override string Tag
    {
      get {return s_tag;}
    }

    public uint Hid
    {
      get {return iHid;}
    }

    /// <summary>
    /// As in HidButton, Hid is keyed by the tag name, here "groupedcontrol", with 0 as the default.
    /// </summary>
    protected override void Persist(IPersistAttributes stream, IMsgSink msgSink)
    {
      stream.Persist(this, s_tag, ref iHid, 0);
    }
  }

  /// <summary>
  /// Node for a "static" element whose single string is kept in sFilename.
  /// </summary>
  [System.CLSCompliant(false)]
  public sealed class StaticImage : Base
  {
    string sFilename;
    static string s_tag = "static";

    public StaticImage(Base parent) : base(parent)
    {
    }

    public static StaticImage CreateNode(Base parent)
    {
      return new StaticImage(parent);
    }

    public static string StaticTag
    {
      get {return s_tag;}
    }

    public override string Tag
    {
      get {return s_tag;}
    }

    /// <summary>
    /// Lower-case getter over sFilename; it returns null until Persist has run, because the field
    /// has no initializer.
    /// </summary>
    public string value
    {
      get {return sFilename;}
    }

    /// <summary>
    /// Uses the virtual Tag rather than s_tag; both return "static", so the key is the same, with
    /// the empty string as the default.
    /// </summary>
    protected override void Persist(IPersistAttributes stream, IMsgSink msgSink)
    {
      stream.Persist(this, Tag, ref sFilename, "");
    }
  }

  /// <summary>
  /// Same shape as StaticImage under the "active" tag; the private field is Value and the public
  /// getter is value, which differ only in case.
  /// </summary>
  [System.CLSCompliant(false)]
  public sealed class ActiveImage : Base
  {
    string Value;
    static string s_tag = "active";

    public ActiveImage(Base parent) : base(parent)
    {
    }

    public static ActiveImage CreateNode(Base parent)
    {
      return new ActiveImage(parent);
    }

    public static string StaticTag
    {
      get {return s_tag;}
    }

    public override string Tag
    {
      get {return s_tag;}
    }

    public string value
    {
      get {return Value;}
    }

    protected override void Persist(IPersistAttributes stream, IMsgSink msgSink)
    {
      stream.Persist(this, Tag, ref Value, "");
    }
  }

  /// <summary>
  /// Attribute-less node for the "activegfx" element.
  /// </summary>
  [System.CLSCompliant(false)]
  public sealed class ActiveGraphics : Base
  {
    static string s_tag = "activegfx";

    public ActiveGraphics(Base parent) : base(parent)
    {
    }

    public static ActiveGraphics CreateNode(Base parent)
    {
      return new ActiveGraphics(parent);
    }

    public static string StaticTag
    {
      get {return s_tag;}
    }

    public override string Tag
    {
      get {return s_tag;}
    }
  }

  /// <summary>
  /// Node for a "pos" element that holds signed x and y integers.
  /// </summary>
  [System.CLSCompliant(false)]
  public sealed class ActivePos : Base
  {
    int iX;
    int iY;
    static string s_tag = "pos";

    public ActivePos(Base parent) : base(parent)
    {
    }

    public static ActivePos CreateNode(Base parent)
    {
      return new ActivePos(parent);
    }

    public static string StaticTag
    {
      get {return s_tag;}
    }

    public override string Tag
    {
      get {return s_tag;}
    }

    public int PosX
    {
      get {return iX;}
    }

    public int PosY
    {
      get {return iY;}
    }

    /// <summary>
    /// Passes iX and iY by ref under the keys "x" and "y", and each defaults to 0.
    /// </summary>
    protected override void Persist(IPersistAttributes stream, IMsgSink msgSink)
    {
      stream.Persist(this, "x", ref iX, 0);
      stream.Persist(this, "y", ref iY, 0);
    }
  }

  /// <summary>
  /// Node for a "size" element that holds signed width and height integers.
  /// </summary>
  [System.CLSCompliant(false)]
  public sealed class ActiveSize : Base
  {
    int iWidth;
    int iHeight;
    static string s_tag = "size";

    public ActiveSize(Base parent) : base(parent)
    {
    }

    public static ActiveSize CreateNode(Base parent)
    {
      return new ActiveSize(parent);
    }

    public static string StaticTag
    {
      get {return s_tag;}
    }

    public override string Tag
    {
      get {return s_tag;}
    }

    public int Width
    {
      get {return iWidth;}
    }

    public int Height
    {
      get {return iHeight;}
    }

    /// <summary>
    /// Keys are "width" and "height", and each defaults to 0.
    /// </summary>
    protected override void Persist(IPersistAttributes stream, IMsgSink msgSink)
    {
      stream.Persist(this, "width", ref iWidth, 0);
      stream.Persist(this, "height", ref iHeight, 0);
    }
  }

  /// <summary>
  /// Same layout as ActivePos, with x and y, but registered under "frompos", so the two differ only
  /// by tag.
  /// </summary>
  [System.CLSCompliant(false)]
  public sealed class ActiveFromPos : Base
  {
    int iX;
    int iY;
    static string s_tag = "frompos";

    public ActiveFromPos(Base parent) : base(parent)
    {
    }

    public static ActiveFromPos CreateNode(Base parent)
    {
      return new ActiveFromPos(parent);
    }

    public static string StaticTag
    {
      get {return s_tag;}
    }

    public override string Tag
    {
      get {return s_tag;}
    }

    public int PosX
    {
      get {return iX;}
    }

    public int PosY
    {
      get {return iY;}
    }

    /// <summary>
    /// Same keys and defaults as ActivePos.Persist.
    /// </summary>
    protected override void Persist(IPersistAttributes stream, IMsgSink msgSink)
    {
      stream.Persist(this, "x", ref iX, 0);
      stream.Persist(this, "y", ref iY, 0);
    }
  }

  /// <summary>
  /// Attribute-less node for the "changeview" element.
  /// </summary>
  [System.CLSCompliant(false)]
  public sealed class ChangeView : Base
  {
    static string s_tag = "changeview";

    public ChangeView(Base parent) : base(parent)
    {
    }

    public static ChangeView CreateNode(Base parent)
    {
      return new ChangeView(parent);
    }

    public static string StaticTag
    {
      get {return s_tag;}
    }

    public override string Tag
    {
      get {return s_tag;}
    }
  }

  /// <summary>
  /// Attribute-less node for the "viewbutton" element.
  /// </summary>
  [System.CLSCompliant(false)]
  public sealed class ViewButton : Base
  {
    static string s_tag = "viewbutton";

    public ViewButton(Base parent) : base(parent)
    {
    }

    public static ViewButton CreateNode(Base parent)
    {
      return new ViewButton(parent);
    }

    public static string StaticTag
    {
      get {return s_tag;}
    }

    public override string Tag
    {
      get {return s_tag;}
    }
  }

  /// <summary>
  /// String-valued node for "id"; its text is stored under its own tag name, with "" as the
  /// default.
  /// </summary>
  [System.CLSCompliant(false)]
  public sealed class Id : Base
  {
    string Value;
    static string s_tag = "id";

    public Id(Base parent) : base(parent)
    {
    }

    public static Id CreateNode(Base parent)
    {
      return new Id(parent);
    }

    public static string StaticTag
    {
      get {return s_tag;}
    }

    public override string Tag
    {
      get {return s_tag;}
    }

    public string value
    {
      get {return Value;}
    }

    protected override void Persist(IPersistAttributes stream, IMsgSink msgSink)
    {
      stream.Persist(this, Tag, ref Value, "");
    }
  }

  /// <summary>
  /// Same string-valued pattern as Id under the "default" tag; Over, Pressed and Anchor below
  /// repeat it with their own tags.
  /// </summary>
  public sealed class Default : Base
  {
    string Value;
    static string s_tag = "default";

    public Default(Base parent) : base(parent)
    {
    }

    public static Default CreateNode(Base parent)
    {
      return new Default(parent);
    }

    public static string StaticTag
    {
      get {return s_tag;}
    }

    public override string Tag
    {
      get {return s_tag;}
    }

    public string value
    {
      get {return Value;}
    }

    protected override void Persist(IPersistAttributes stream, IMsgSink msgSink)
    {
      stream.Persist(this, Tag, ref Value, "");
    }
  }

  /// <summary>
  /// String-valued node for the "over" tag.
  /// </summary>
  public sealed class Over : Base
  {
    string Value;
    static string s_tag = "over";

    public Over(Base parent) : base(parent)
    {
    }

    public static Over CreateNode(Base parent)
    {
      return new Over(parent);
    }

    public static string StaticTag
    {
      get {return s_tag;}
    }

    public override string Tag
    {
      get {return s_tag;}
    }

    public string value
    {
      get {return Value;}
    }

    protected override void Persist(IPersistAttributes stream, IMsgSink msgSink)
    {
      stream.Persist(this, Tag, ref Value, "");
    }
  }

  /// <summary>
  /// String-valued node for the "pressed" tag.
  /// </summary>
  public sealed class Pressed : Base
  {
    string Value;
    static string s_tag = "pressed";

    public Pressed(Base parent) : base(parent)
    {
    }

    public static Pressed CreateNode(Base parent)
    {
      return new Pressed(parent);
    }

    public static string StaticTag
    {
      get {return s_tag;}
    }

    public override string Tag
    {
      get {return s_tag;}
    }

    public string value
    {
      get {return Value;}
    }

    protected override void Persist(IPersistAttributes stream, IMsgSink msgSink)
    {
      stream.Persist(this, Tag, ref Value, "");
    }
  }

  /// <summary>
  /// String-valued node for the "anchor" tag.
  /// </summary>
  public sealed class Anchor : Base
  {
    string Value;
    static string s_tag = "anchor";

    public Anchor(Base parent) : base(parent)
    {
    }

    public static Anchor CreateNode(Base parent)
    {
      return new Anchor(parent);
    }

    public static string StaticTag
    {
      get {return s_tag;}
    }

    public override string Tag
    {
      get {return s_tag;}
    }

    public string value
    {
      get {return Value;}
    }

    protected override void Persist(IPersistAttributes stream, IMsgSink msgSink)
    {
      stream.Persist(this, Tag, ref Value, "");
    }
  }
}
