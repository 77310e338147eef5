namespace PelraNor.Models
{
    /// <summary>
    /// One way to confirm a registration found by account number: a contact's masked e-mail or
    /// phone, or the customer-service call back (ContactKey 0).
    /// </summary>
    public class ContactToVerify
    {
        public int ContactKey { get; set; }
        /// <summary>"Email", "Phone" or "CustomerService".</summary>
        public string Method { get; set; }
        public string Text { get; set; }

        public override string ToString() => Text;
    }
}
