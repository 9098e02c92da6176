/*
 * Data classes that carry one order through printing. A Pedido holds its Itens, ImprimirPedido
 * fills each item's LocaisImpressao with location names, and each GrupoImpressao gathers the items
 * that share one location so that location gets its own ticket.
 */
using System;
using System.Collections.Generic;

namespace ServerTelmeTro.Impressao
{
    public class GrupoImpressao
    {
        public string LocalImpressao { get;set; }
        public List<Itens> Itens { get; set; }
    }
    public class Itens
    {
        public string DescricaoProduto { get; set; }
        public string NumPedido { get; set; }
        public DateTime DataHora { get; set; }
        public int CodPro { get; set; }
        public float Quantidade { get; set; }
        public string Obs { get; set; }
        /// <summary>
        /// Filled by ImprimirPedido from the product's location codes; an item listed under several
        /// locations ends up in several groups.
        /// </summary>
        public List<string> LocaisImpressao { get; set; }
        public List<string> Impressoras { get; set; }

    }

    public class Pedido
    {
        public string CodMesa { get; set; }
        public int CodGarcom { get; set; }
        public int CodEmp { get; set; }
        public string NumPedido { get; set; }
        /// <summary>
        /// Defaults to the moment the object is created.
        /// </summary>
        public DateTime DataHora { get; set; } = DateTime.Now;
        public string NumMesaEntrega { get; set; }
        public string MesaOuComanda { get; set; }
        public bool Impresso { get; set; }
        public string NomeGarcom { get; set; }
        public List<Itens> Itens { get; set; }

        public override string ToString()
        {
            // Itens must be set, since its Count is read.
            return $"CodMesa: {CodMesa} | CodGarçom: {CodGarcom} | CodEmp: {CodEmp} | NumPedido: {NumPedido} | DataHora: {DataHora:dd/MM/yyyy} | " +
                   $"NumMesaEntrega: {NumMesaEntrega} | MesaOuComanda: {MesaOuComanda} | Impresso: {Impresso} | Itens: {Itens.Count}";
        }
    }

}
