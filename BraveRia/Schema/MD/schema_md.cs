/*
 * Declares the element classes of one schema and a registry that pairs each element tag with its
 * factory. Each element class derives from BraveRia.Base, returns one static tag string from both
 * StaticTag and the instance Tag, and is built through a static CreateNode that fits the
 * CreateHandler delegate. Part and Unit override Persist to hand their attribute fields to a
 * stream by attribute name, each with a default value. Schema holds a single QuickerSchema that is
 * built with a validator and a registration callback, and the callback binds each tag to its
 * CreateNode.
 */
using System;
using BraveRia;
using BraveRia.Schema;
using BraveRia.Validator;
using System.Reflection;

namespace BraveRia.Schema.MD {

/// <summary> 
/// Element  MODEL
/// </summary>
public sealed class Model: BraveRia.Base
{
	// constructor
	public Model(BraveRia.Base parent): base(parent) { }

	// factory method
	public static Model CreateNode(BraveRia.Base parent)
	{
		return new Model(parent);
	}


	#region introspection

	/// <summary> 
	/// Static Tag
	/// </summary>
	public static string StaticTag { get { return s_tag; } }
	/// <summary>
	/// Tag returns this same field, so a node and its class always report the same tag.
	/// </summary>
	private static string s_tag = "model";

	/// <summary> 
	/// Instance Tag
	/// </summary>
	public override string Tag { get { return s_tag; } }

	#endregion

	#region data tables


	#endregion

}; // class Model






///////////////////////////////////////////////////////////////////////////////

///////////////////////////////////////////////////////////////////////////////

///////////////////////////////////////////////////////////////////////////////

/// <summary> 
/// Element  PART
/// </summary>
public sealed class Part: BraveRia.Base
{
	// constructor
	public Part(BraveRia.Base parent): base(parent) { }

	// factory method
	public static Part CreateNode(BraveRia.Base parent)
	{
		return new Part(parent);
	}


	#region introspection

	/// <summary> 
	/// Static Tag
	/// </summary>
	public static string StaticTag { get { return s_tag; } }
	private static string s_tag = "part";

	/// <summary> 
	/// Instance Tag
	/// </summary>
	public override string Tag { get { return s_tag; } }

	#endregion

	#region data tables


	// Attributes

	/// <summary> 
	/// Attribute 'hid'
	/// </summary>
	public uint Hid { get { return m_hid; } }
	/// <summary>
	/// There is no setter. Persist is the only code shown that writes this field, through its ref
	/// argument.
	/// </summary>
	private uint m_hid;


	/// <summary> 
	/// Attribute 'res'
	/// </summary>
	public string Res { get { return m_res; } }
	private string m_res;


	#endregion

	/// <summary>
	/// Passing the fields by ref lets the stream both read and assign them.
	/// </summary>
	protected override void Persist(BraveRia.IPersistAttributes stream, BraveRia.IMsgSink msgSink)
	{
		// The last argument is the attribute's default value: 0 for hid and null for res.
		stream.Persist(this, "hid", ref m_hid, 0);
		stream.Persist(this, "res", ref m_res, null);
	}

}; // class Part






///////////////////////////////////////////////////////////////////////////////

///////////////////////////////////////////////////////////////////////////////

///////////////////////////////////////////////////////////////////////////////

/// <summary> 
/// Element  UNIT
/// </summary>
public sealed class Unit: BraveRia.Base
{
	// constructor
	public Unit(BraveRia.Base parent): base(parent) { }

	// factory method
	public static Unit CreateNode(BraveRia.Base parent)
	{
		return new Unit(parent);
	}


	#region introspection

	/// <summary> 
	/// Static Tag
	/// </summary>
	public static string StaticTag { get { return s_tag; } }
	private static string s_tag = "unit";

	/// <summary> 
	/// Instance Tag
	/// </summary>
	public override string Tag { get { return s_tag; } }

	#endregion

	#region data tables


	// Attributes

	/// <summary> 
	/// Attribute 'foreground_x_degrees'
	/// </summary>
	public uint ForegroundXDegrees
	{
		get { return m_foregroundXDegrees; }
		set { m_foregroundXDegrees = value; }
	}
	private uint m_foregroundXDegrees;

	/// <summary> 
	/// Attribute 'foreground_y_degrees'
	/// </summary>
	public uint ForegroundYDegrees
	{
		get { return m_foregroundYDegrees; }
		set { m_foregroundYDegrees = value; }
	}
	private uint m_foregroundYDegrees;

	/// <summary> 
	/// Attribute 'background_x_degrees'
	/// </summary>
	public uint BackgroundXDegrees
	{
		get { return m_backgroundXDegrees; }
		set { m_backgroundXDegrees = value; }
	}
	private uint m_backgroundXDegrees;

	/// <summary> 
	/// Attribute 'background_y_degrees'
	/// </summary>
	public uint BackgroundYDegrees
	{
		get { return m_backgroundYDegrees; }
		set { m_backgroundYDegrees = value; }
	}
	private uint m_backgroundYDegrees;

	/// <summary> 
	/// Attribute 'activeunit'
	/// </summary>
	public bool Activeunit
	{
		get { return m_activeunit; }
		set { m_activeunit = value; }
	}
	private bool m_activeunit;


	#endregion

	/// <summary>
	/// Unlike Part, Unit exposes setters, so these fields may be set through the properties as well
	/// as through the stream.
	/// </summary>
	protected override void Persist(BraveRia.IPersistAttributes stream, BraveRia.IMsgSink msgSink)
	{
		stream.Persist(this, "foreground_x_degrees", ref m_foregroundXDegrees, 0);
		stream.Persist(this, "foreground_y_degrees", ref m_foregroundYDegrees, 0);
		stream.Persist(this, "background_x_degrees", ref m_backgroundXDegrees, 0);
		stream.Persist(this, "background_y_degrees", ref m_backgroundYDegrees, 0);
		// activeunit defaults to false, and the four degree attributes default to 0.
		stream.Persist(this, "activeunit", ref m_activeunit, false);
	}

}; // class Unit







public sealed class Schema
{
	/// <summary>
	/// The private constructor blocks instances, so Schema is reached only through the static
	/// Instance.
	/// </summary>
	private Schema() {}

	/// <summary>
	/// The schema is returned as ISchema, so callers see only that interface.
	/// </summary>
	public static ISchema Instance { get { return s; } }

	/// <summary>
	/// This static readonly field is built once, when Schema is first used. The validator is given
	/// the executing assembly and the name "schema_md.pr0".
	/// </summary>
	private static readonly QuickerSchema s =
		new QuickerSchema(
			new ValidatorInContext(Assembly.GetExecutingAssembly(), "schema_md.pr0"),
			new RegisterNodeHandler(RegisterNodes)
		);

	/// <summary>
	/// This method is wrapped in a RegisterNodeHandler so that the QuickerSchema can call it and
	/// pass itself as sc.
	/// </summary>
	private static void RegisterNodes(QuickerSchema sc)
	{
		// Each call pairs a class's StaticTag with its CreateNode, so a class is registered under
		// the same string it reports as Tag.
		sc.Register(Model.StaticTag, new CreateHandler(Model.CreateNode));
		sc.Register(Unit.StaticTag, new CreateHandler(Unit.CreateNode));
		sc.Register(Part.StaticTag, new CreateHandler(Part.CreateNode));
	}
} // class Schema

} // namespace BraveRia.Schema.MD

/* EOF Schema/Md/schema_md.cs */
