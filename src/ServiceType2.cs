/*
 * Serializable pair of a numeric Id and a Description; the parameterless constructor marks an
 * unset entry with Id -1 and an empty Description.
 */
using System;

namespace com.lordevan.Rows
{
    [Serializable]
    public class ServiceType2
    {
        public string Description;

        public long Id;

        private ErrorLog<ServiceType2> _ErrorLog = new ErrorLog<ServiceType2>();

        public ServiceType2(long id, string description)
        {
            Id = id;
            Description = description;
        }

        public ServiceType2()
        {
            Id = -1;
            Description = string.Empty;
        }
    }
}
