/*
 * Extends MelraViaException with a category, General or DbNotFound, and also keeps a second
 * MelraViaException built from the same source exception and info strings. The two-argument
 * constructor leaves ExType at its default value, General; the three-argument constructor sets it.
 */
using System;
using MelraVia.MT.Entity;

namespace MelraVia.MT.Android.Wrappers
{
    public class MTAndroidException : MelraViaException
    {
        #region Data Members

        /// <summary>
        /// A separate instance from the base object, though built from the same arguments;
        /// replacing it through the property does not change the base exception.
        /// </summary>
        private MelraViaException _melraviaException;
        private ExceptionTypeEnum _exType;

        #endregion

        #region Constructors

        public MTAndroidException(System.Exception sourceException, string[] infoOptional) : base(sourceException, infoOptional)
        {
            _melraviaException = new MelraViaException(sourceException, infoOptional);
        }

        public MTAndroidException(System.Exception sourceException, string[] infoOptional, ExceptionTypeEnum exType) : base(sourceException, infoOptional)
        {
            _melraviaException = new MelraViaException(sourceException, infoOptional);
            _exType = exType;
        }

        #endregion

        #region Public Methods

        public MelraViaException MelraViaException
        {
            get
            {
                return _melraviaException;
            }
            set
            {
                _melraviaException = value;
            }
        }

        public enum ExceptionTypeEnum
        { 
            General,
            DbNotFound
        }

        public ExceptionTypeEnum ExType
        { 
            get
            {
                return _exType;
            }
            set
            {
                _exType = value;
            }
        }

        #endregion
    }
}
