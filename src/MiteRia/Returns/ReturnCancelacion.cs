namespace MiteRia.Returns
{
    /// <summary>
    /// Result of Cancelacion.cancela. IsCancelado tells whether the service answered and its
    /// acknowledgement was read (AcuseBE); otherwise CodigoError and ErrorDetalle hold the reason:
    /// 1000 local failure, else the service's code.
    /// </summary>
    public class ReturnCancelacion
    {
        public Cancelacion.Acuse AcuseBE { get; set; }
        public bool IsCancelado { get; set; }
        public string CodigoError { get; set; }
        public string ErrorDetalle { get; set; }
    }
}
