-- Rows a first run of PAF_ECF needs (loaded into pdv1 by db/start.sh): the payment methods of the
-- payment combo and the DAV types that DAV_Identifica lists.
INSERT INTO FORMAPAGAMENTO (codPagSAT, DESCRICAO, INDICE) VALUES (1, 'Dinheiro', 1), (3, 'Cartão de Crédito', 2), (4, 'Cartão de Débito', 3), (2, 'Cheque', 4), (99, 'Outros', 5);
INSERT INTO DAV_TIPO (CODIGO, TIPO) VALUES (1, 'ORÇAMENTO'), (2, 'PEDIDO');
