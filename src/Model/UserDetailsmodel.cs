/*
 * Bindable view models: UserDetails holds an ObservableCollection of MappingDetails, and each
 * MappingDetails turns its numeric StatusId into display text and a color name.
 */
using System;
using System.Collections.ObjectModel;

namespace BankIntegrations.Model
{
    public class UserDetails
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public ObservableCollection<MappingDetails> UserDtlData { get; set; }
        public long UserId { get; set; }
    }

    public class PromotionalContent
    {
        public String AccountCreationURL { get; set; }
    }
    public class MappingDetails
    {
        public string BankName { get; set; }
        public string CorporateId { get; set; }
        public string UserId { get; set; }
        public int empid { get; set; }
        public string AccountNo { get; set; }
        public string IFSCCode { get; set; }
        public string BankLedger { get; set; }
        public string UserJSONData { get; set; }

        public long StatusId { get; set; }

        public string PromotionURL { get; set; }

        public string TxtDltDereg { get; set; }

        /// <summary>
        /// Enum.GetName maps StatusId by value: 2 gives "Registered" and StatusColor "ForestGreen",
        /// while a value outside 0 to 2 gives null.
        /// </summary>
        public String Status
        {
            get
            {
                return Enum.GetName(typeof(StatusCodes), this.StatusId);
            }
        }

        public String StatusColor
        {
            get
            {
                return Enum.GetName(typeof(StatusCodesColors), this.StatusId);
            }
        }
    }


}
