/*
 * Holds one parcel's dimensions, weight and the references a customer supplies for it. Comment and
 * Reference are the only normalized values: their setters replace null with an empty string and
 * pass the text through util.Truncate with a limit of 50, and their getters also return an empty
 * string while the backing field is still null. Every other property stores and returns its value
 * unchanged, so the four customer reference strings can stay null. Both populating constructors
 * assign through the properties, so the same normalization applies whether a Parcel is built in
 * one call or set field by field.
 */
using System.Linq;
using Scrypt;

namespace com.lordevan.Rows
{
    // Class Parcel "Passed by Reference/Value from Customer"
    public class Parcel
    {
        #region Fields (7) 

        /// <summary>
        /// Null only until Comment is first set; the getter hides that by returning an empty
        /// string.
        /// </summary>
        private string _Comment;
        private string _CustomerMasterParcelId;
        private string _CustomerParcelId;
        private string _CustomerReference1;
        private string _CustomerReference2;
        private int _Height;
        private int _Length;
        private long _ParcelId;
        private string _Reference;
        private int _Weight;
        private int _Width;

        /// <summary>
        /// One Utilities instance per Parcel, used only by the Comment and Reference setters.
        /// </summary>
        private Utilities util = new Utilities();

        #endregion Fields 

		#region Properties (16)

        //
        // Optional relates to a message to the receiving user (a note from
        // the customer for delivery personnel.
        //
        public string Comment
		{ 
			get
			{
				if (_Comment == null)
				{
					return "";
				}
				else
				{
					return _Comment; 
				}
			}
            set
            {
                // Null is coalesced before the call so util.Truncate never receives null; for
                // example, a 60-character note is handed over with the limit 50.
                _Comment = util.Truncate((value == null ? "" : value), 50);   
            }
        }

        //
        // Stores the client's master parcel ID.
        //
        public string CustomerMasterParcelId
        {
            get
            {
                return _CustomerMasterParcelId;
            }
            set
            {
                // Stored as given, with no null coalescing or length limit, unlike Comment and
                // Reference.
                _CustomerMasterParcelId = value;
            }
        }

        //
        // Reference input by client (refference number)
        //
        public string CustomerParcelId
        {
            get
            {
                return _CustomerParcelId;
            }
            set
            {
                _CustomerParcelId = value;
            }
        }

        //
        // Reference input by client (refference number)
        //
        public string CustomerReference1
        {
            get
            {
                return _CustomerReference1;
            }
            set
            {
                _CustomerReference1 = value;
            }
        }

        //
        // Reference input by client (refference number)
        //
        public string CustomerReference2
        {
            get
            {
                return _CustomerReference2;
            }
            set
            {
                _CustomerReference2 = value;
            }
        }


        //
        // Height of parcel
        //
        public int Height
        {
            get
            {
                return _Height;
            }
            set
            {
                _Height = value;
            }
        }

        //
        // Length of parcel -- max of 72"
        //
        public int Length
        {
            get
            {
                return _Length;
            }
            set
            {
                // Any int is accepted; no range check runs in this setter.
                _Length = value;
            }
        }

        /// <summary>
        /// Public field with no property logic, starting at -1 rather than the default 0.
        /// </summary>
        public int ParcelType = -1; // PROTECTED

        //
        // when reading passed in value this value will be 0 as not passed in  -- future?
        //
        public long ParcelId
        {
            get
            {
                // A Parcel built by the default constructor returns 0 here until this is assigned.
                return _ParcelId;
            }
            set
            {
                _ParcelId = value;
            }
        }

        //
        // Reference input by client (refference number)
        //
        public string Reference
        {
            get
            {
                if (_Reference == null)
                {
                    return "";
                }
                else
                {
                    return _Reference;
                }
            }
            set
            {
                // Same normalization as Comment: null becomes an empty string, then util.Truncate
                // is applied with 50.
                _Reference = util.Truncate((value == null ? "" : value), 50);  
            }
        }

        //
        // Weight of the parcel -- system assumes a pound
        //
        public int Weight
        {
            get
            {
                return _Weight;
            }
            set
            {
                _Weight = value;
            }
        }

        //
        // width of parceL -- max of 72"
        //
        public int Width
        {
            get
            {
                return _Width;
            }
            set
            {
                _Width = value;
            }
        }

		#endregion Properties 

        #region Constructors (2) 

        //
        // default constructor
        //
        public Parcel()
        {
        }
        
        //
        // inited constructor
        //
        public Parcel(string reference, int length, int height, int width, string comment, int weight)
        {
            // Assigning through the properties applies the Comment and Reference normalization;
            // the four customer reference fields and ParcelType keep their defaults.
            this.Comment = comment;
            this.Height = height;
            this.Length = length;
            this.Reference = reference;
            this.Weight = weight;
            this.Width = width;
        }

        //
        // Constructor includes the additional Parcel reference fields
        //
        public Parcel(string reference, int length, int height, int width, string comment, int weight, string customerParcelId, string customerMasterParcelId,
            string customerReference1, string customerReference2)
        {
            // The customer id and reference strings are stored as passed, including null, while
            // Comment and Reference are still normalized by their setters.
            this.CustomerMasterParcelId = customerMasterParcelId;
            this.CustomerParcelId = customerParcelId;
            this.CustomerReference1 = customerReference1;
            this.CustomerReference2 = customerReference2;
            this.Comment = comment;
            this.Height = height;
            this.Length = length;
            this.Reference = reference;
            this.Weight = weight;
            this.Width = width;
        }

		#endregion Constructors 
    }
}
