/*
 * Numbers the UI languages as an enum: system is 0, and the locale codes run from en_us at 1 to
 * ja_ep at 18.
 */
namespace Garnelia
{
    class CleDef
    {
        public enum UI_Language
        {
            system = 0,
            en_us = 1,
            en_gb = 2,
            es = 3,
            de = 4,
            it = 5,
            ja = 6,
            ko = 7,
            zh_cn = 8,
            zh_tw = 9,
            fr_fr = 10,
            fr_ca = 11,
            pt_br = 12,
            pt_pt = 13,
            tr_tr = 14,
            th_th = 15,
            vi_vn = 16,
            ru = 17,
            ja_ep = 18
        }
    }
}
