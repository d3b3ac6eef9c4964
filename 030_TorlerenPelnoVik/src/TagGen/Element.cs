using System;
using System.Collections.Generic;

namespace Torleren.PelnoVik.TagGen
{
    /// <summary>
    /// xml element in the definition file
    /// </summary>
    abstract class Element : IElement, IContent, IVisitorTarget
    {
        /// <summary>
        /// Element attributes
        /// </summary>
        private Dictionary<string, Content> mAttributes = new Dictionary<string, Content>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Element content
        /// </summary>
        private Content mValue;

        /// <summary>
        /// The parent element
        /// </summary>
        protected IParentElement mParent;

        /// <summary>
        /// The full name of the element
        /// </summary>
        private string mFullName = string.Empty;

        /// <summary>
        /// Default costructor
        /// </summary>
        /// <param name="anElement">The parent element</param>
        protected Element(IParentElement anElement)
        {
            mParent = anElement;
            if (null != mParent)
            {
                // The element adds itself to its parent while it is built, so creating one is
                // enough to attach it.
                mParent.AddElement(this);
            }
        }

        /// <summary>
        /// Element name attribute value
        /// </summary>
        public string Name
        {
            get
            {
                if (!mAttributes.ContainsKey("name"))
                {
                    return string.Empty;
                }
                return (string)mAttributes["name"].CurrentValue;
            }
        }

        /// <summary>
        /// Full name of the element
        /// </summary>
        public string FullName
        {
            get
            {
                // The full name is cached once it is not empty; a later rename or a parent that
                // gets its name later is not reflected.
                if (mFullName == string.Empty)
                {
                    string lParentName = string.Empty;
                    if (null != mParent)
                    {
                        lParentName = mParent.GetFullName();
                    }
                    if (lParentName != string.Empty)
                    {
                        // A parent "a" with child "b" gives "a.b"; with no parent name, only the
                        // element's own name is used.
                        mFullName = string.Format("{0}.{1}", lParentName, Name);
                    }
                    else
                    {
                        mFullName = Name;
                    }
                }
                return mFullName;
            }
        }

        /// <summary>
        /// List of the name of the attributes
        /// </summary>
        public List<string> AttributeNames
        {
            get
            {
                List<string> lAttributeNames = new List<string>(mAttributes.Keys);
                return lAttributeNames;
            }
        }

        /// <summary>
        /// Get content for attribute
        /// </summary>
        /// <param name="aName">Name of the attribute</param>
        /// <returns></returns>
        public Content this[string aName]
        {
            get
            {
                if (mAttributes.ContainsKey(aName.ToLowerInvariant()))
                {
                    return mAttributes[aName.ToLowerInvariant()];
                }
                // A missing attribute returns the shared empty content rather than null.
                return Content.Empty;
            }
            set
            {
                mAttributes[aName.ToLowerInvariant()] = value;
            }
        }

        /// <summary>
        /// Get the direct parent element
        /// </summary>
        public IParentElement Parent
        {
            get { return mParent; }
        }

        /// <summary>
        /// Add a new attribute to the element
        /// </summary>
        /// <param name="aName">Name of the attribute</param>
        /// <param name="aDefinition">Attribute definition text, may contain any element/attribute reference expression</param>
        public void AddAttribute(string aName, string aDefinition)
        {
            mAttributes[aName.ToLowerInvariant()] = new Content(aDefinition);
        }

        /// <summary>
        /// Check if the element is from the specific type.  Will check its parents as well
        /// </summary>
        /// <param name="aType"></param>
        /// <returns></returns>
        public bool IsFromTypeOf(Type aType)
        {
            if (GetType() == aType)
            {
                return true;
            }
            // Walks up through the parents, so an element nested anywhere under a matching type
            // counts.
            return mParent?.IsTypeOf(aType) ?? false;
        }

        /// <summary>
        /// Definition of the element value, may contain any element/attribute reference expression
        /// </summary>
        public string Definition
        {
            get
            {
                if (null != mValue)
                {
                    return mValue.Definition;
                }
                return string.Empty;
            }
            set
            {
                // Setting the definition replaces the content, so an expression set earlier is
                // lost; set Definition before Expression.
                mValue = new Content(value);
            }
        }

        /// <summary>
        /// Get/set the current value of the content
        /// </summary>
        public Result CurrentValue
        {
            get
            {
                if (null != mValue)
                {
                    return mValue.CurrentValue;
                }
                return Result.NullResult;
            }
            set
            {
                // Setting a value, hash or expression before Definition exists does nothing.
                if (null != mValue)
                {
                    mValue.CurrentValue = value;
                }
            }
        }

        /// <summary>
        /// Get/Set the current hash value of the content
        /// </summary>
        public Result CurrentHash
        {
            get
            {
                if (null != mValue)
                {
                    return mValue.CurrentHash;
                }
                return Result.NullResult;
            }
            set
            {
                if (null != mValue)
                {
                    mValue.CurrentHash = value;
                }
            }
        }

        /// <summary>
        /// Get the current pattern of the content
        /// </summary>
        public Result CurrentPattern
        {
            get
            {
                if (null != mValue)
                {
                    return mValue.CurrentPattern;
                }
                return Result.NullResult;
            }
        }

        /// <summary>
        /// Set the expression for the content
        /// </summary>
        public IExpression Expression
        {
            set
            {
                if (null != mValue)
                {
                    mValue.Expression = value;
                }
            }
        }

        /// <summary>
        /// Do the evaluation and compute the current value
        /// </summary>
        public void Evaluate()
        {
            if (null == mValue)
            {
                return;
            }
            mValue.Evaluate();
        }

        /// <summary>
        /// Do the pattern evaluation and compute the current pattern
        /// </summary>
        public void EvaluatePattern()
        {
            if (null == mValue)
            {
                return;
            }
            mValue.EvaluatePattern();
        }

        /// <summary>
        /// Implementation of IVisitor.
        /// Visitor target implementation
        /// </summary>
        /// <param name="anVisitor"></param>
        public abstract void Accept(IVisitor anVisitor);

        /// <summary>
        /// compare if the content of a element is equal to this element
        /// </summary>
        /// <param name="aElement"></param>
        /// <returns></returns>
        public bool Equals(Element aElement)
        {
            // The element types and definitions must match, and attributes are compared in both
            // directions, so an attribute on only one side makes them differ unless its definition
            // equals empty content.
            if (aElement.GetType() != GetType())
            {
                return false;
            }
            if (aElement.Definition != Definition)
            {
                return false;
            }
            foreach (string aName in aElement.mAttributes.Keys)
            {
                if (aElement[aName].Definition != this[aName].Definition)
                {
                    return false;
                }
            }

            foreach (string aName in mAttributes.Keys)
            {
                if (this[aName].Definition != aElement[aName].Definition)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
