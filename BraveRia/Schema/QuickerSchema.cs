/*
 * Maps tags to creation callbacks and builds nodes by tag, while passing each parse-validation
 * callback through to an optional validator. Creator returns the schema itself, and Validator
 * returns the wrapped validator. With no validator, the boolean checks return true and the
 * notifications do nothing, so parsing goes ahead unvalidated. Tags can be registered during
 * construction through a callback that receives the new schema.
 */
using System.Collections.Generic;

namespace BraveRia.Schema {
    public delegate void RegisterNodeHandler(QuickerSchema schema);

    public sealed class QuickerSchema: ISchema, ICreateNodes, IValidateNodes {
        private IValidateNodes m_validator;
        private Dictionary<string, CreateHandler> m_createHandlers = new Dictionary<string, CreateHandler>();

        public QuickerSchema(IValidateNodes validator) { m_validator = validator; }
        /// <summary>
        /// The validator is assigned before the callback runs, so handlers registered there see a
        /// complete schema; a null callback registers nothing.
        /// </summary>
        public QuickerSchema(IValidateNodes validator, RegisterNodeHandler registerNodeHandler) {
            m_validator = validator;
            if (registerNodeHandler != null) {
                registerNodeHandler(this);
            }
        }

        public void Register(string tag, CreateHandler createHandler) {
            // Dictionary.Add throws ArgumentException for a tag that is already registered, so
            // each tag keeps its first handler.
            m_createHandlers.Add(tag, createHandler);
        }

        /// <summary>
        /// An unregistered tag returns null instead of throwing.
        /// </summary>
        public Base Create(string tag, Base parent) {
            Base b = null;
            if (m_createHandlers.ContainsKey(tag)) {
                b = m_createHandlers[tag](parent);
            }
            return b;
        }

        public bool IsKnown(string tag) {
            return (m_createHandlers.ContainsKey(tag));
        }

        public ICreateNodes Creator {
            get { return this; }
        }

        public IValidateNodes Validator {
            get { return m_validator; }
        }

        public void Starting() {
            if (m_validator != null) {
                m_validator.Starting();
            }
        }

        public bool MoveToChild(ParseParams pp) {
            if (m_validator == null) {
                return true;
            }
            return m_validator.MoveToChild(pp);
        }

        public bool StartElement(ParseParams pp) {
            if (m_validator == null) {
                return true;
            }
            return m_validator.StartElement(pp);
        }

        public bool EndElement(ParseParams pp) {
            if (m_validator == null) {
                return true;
            }
            return m_validator.EndElement(pp);
        }

        public void ReturnToParent() {
            if (m_validator != null) {
                m_validator.ReturnToParent();
            }
        }

        public void Finishing() {
            if (m_validator != null) {
                m_validator.Finishing();
            }
        }
    }
}
