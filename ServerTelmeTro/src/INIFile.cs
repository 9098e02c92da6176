using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ServerTelmeTro
{
    /// <summary>
    /// Lê e grava um arquivo .ini ([Seção] e Chave=Valor). Código gerenciado, pois a API de
    /// perfis do Windows não existe no Mono.
    /// </summary>
    public class INIFile
    {
        private readonly string sCaminho;

        public INIFile(string pCaminho)
        {
            sCaminho = pCaminho;
        }

        /// <summary>
        /// Retorna o valor da chave, ou "" quando o arquivo, a seção ou a chave não existem.
        /// </summary>
        public string Read(string pSecao, string pChave)
        {
            List<string> lLinhas = LerLinhas();
            int iLinha = BuscaChave(lLinhas, pSecao, pChave);
            return iLinha < 0 ? "" : lLinhas[iLinha].Substring(lLinhas[iLinha].IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// Grava o valor da chave, criando o arquivo, a seção e a chave quando não existem.
        /// </summary>
        public void Write(string pSecao, string pChave, string pValor)
        {
            List<string> lLinhas = LerLinhas();
            int iLinha = BuscaChave(lLinhas, pSecao, pChave);
            if (iLinha >= 0)
            {
                lLinhas[iLinha] = pChave + "=" + pValor;
            }
            else
            {
                int iSecao = lLinhas.FindIndex(l => l.Trim().Equals("[" + pSecao + "]", StringComparison.OrdinalIgnoreCase));
                if (iSecao < 0)
                {
                    lLinhas.Add("[" + pSecao + "]");
                    iSecao = lLinhas.Count - 1;
                }
                lLinhas.Insert(iSecao + 1, pChave + "=" + pValor);
            }
            File.WriteAllLines(sCaminho, lLinhas);
        }

        private List<string> LerLinhas()
        {
            return File.Exists(sCaminho) ? File.ReadAllLines(sCaminho).ToList() : new List<string>();
        }

        private static int BuscaChave(List<string> pLinhas, string pSecao, string pChave)
        {
            bool bNaSecao = false;
            for (int i = 0; i < pLinhas.Count; i++)
            {
                string sLinha = pLinhas[i].Trim();
                if (sLinha.StartsWith("[") && sLinha.EndsWith("]"))
                {
                    bNaSecao = sLinha.Substring(1, sLinha.Length - 2).Trim().Equals(pSecao, StringComparison.OrdinalIgnoreCase);
                }
                else if (bNaSecao && sLinha.Contains("=") &&
                         sLinha.Substring(0, sLinha.IndexOf('=')).Trim().Equals(pChave, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
