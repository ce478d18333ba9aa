using System;

using System.Collections.Generic;
using BraveRia.StrictTreebuilder;

/** \namespace BraveRia.StrictTreebuilder
 * \brief Namespace for StrictTreebuilder.
 */
namespace BraveRia.StrictTreebuilder
{

	/** \class StrictTreebuilder
	 * \brief Class StrictTreebuilder creater and validater methods of creating and validating
	 * a base instance
	 */
public class StrictTreebuilder : IElementHandler
{
	private Base			m_root;
	private Base			m_cur;
	private ICreateNodes	m_creator;
	private IValidateNodes	m_validator;
	
	public void LoadSchemaProperties(ISchema schema)
	{
		this.m_creator   = schema.Creator;
		this.m_validator = schema.Validator;
	}

	public Base Root
	{
		get {
			return this.m_root;
		}
	}

	/**
	 * \brief Initialization code
	 */
	public void Starting()
	{
		// Clears state so one builder can parse several documents in turn.
		m_root = null;
		m_cur  = null;
       
		if (this.m_validator != null)
			this.m_validator.Starting();
	}

	/** \method StartElement
	 * \brief Create and validate a node for the tag
	 * \param tag, Base.Tag
	 * \param attribute strings
	 */
	public bool StartElement(string tag, Dictionary<String,String> attributes)
	{
		ParseParams pp = new ParseParams(m_cur, tag, attributes, null);
		if (this.InvalidInContext(pp))
		{
			throw new InvalidNodeException();
		}
		// Creator receives the current node as parent; pp.Node is set here so the validator's
		// StartElement check sees the new node.
		m_cur = pp.Node = m_creator.Create(tag, m_cur);
		
		if (this.m_cur == null)
		{
			throw new UnknownNodeException();
		}
		if (this.InvalidStartElement(pp))
		{
			throw new InvalidNodeException();
		}

		// The first node created becomes root; later top-level starts after root closes become new
		// current nodes but never replace root.
		if (m_root == null)
			m_root = m_cur;

		// Attributes are applied only after validation passes, so a rejected element never gets
		// persisted attributes.
		m_cur.Save = true;
		if (attributes.Count > 0)
		{
			PersistAttributes pa = new PersistAttributes(attributes, true);
			if (!m_cur.PersistNode(pa, null))
			{
				throw new InvalidNodeException();
			}
		}
		
		return true;
	}

	public bool EndElement()
	{
		// Moving to the parent first means the end check validates the parent, not the closed
		// node; closing the root leaves m_cur null and skips it.
		m_cur = m_cur.Parent;

		if (m_cur != null)
		{
		   if (this.InValidEndElement())
		   {
			   throw new InvalidNodeException();
		   }
		}
		// Runs even when the root closes, keeping the validator's depth in step with StartElement
		// calls.
		if (this.m_validator != null)
         this.m_validator.ReturnToParent();

		return true;
	}

	public void Finished()
	{
		if (this.m_validator != null)
			this.m_validator.Finishing();
	}

   private bool InvalidInContext(ParseParams pp)
	{
		return (this.m_validator != null && !this.m_validator.MoveToChild(pp));
	}

	private bool InvalidStartElement(ParseParams pp)
	{
		return (this.m_validator != null && !this.m_validator.StartElement(pp));
	}

	private bool InValidEndElement()
	{
		return (this.m_validator != null && !this.m_validator.EndElement(new ParseParams(m_cur, m_cur.Tag, null)));
	}

} // end of class StrictTreebuilder

} // end of namespace BraveRia.StrictTreebuilder
