/*
 * Top-level C# members as a stylesheet's msxsl:script CDATA holds them. Bodies and initializers
 * are only matched for their brackets; each declaration's tokens span the whole declaration.
 */
grammar McsScript;

program
    : (variableDecleration | functionDecleration | structDecleration | classDecleration)* EOF
    ;

variableDecleration
    : modifier* type variable (',' variable)* ';'
    ;

variable
    : name ('=' initializer)?
    ;

functionDecleration
    : modifier* type name typeArgs? '(' args ')' (block | ';')
    ;

args
    : (parens | ~('(' | ')'))*
    ;

structDecleration
    : modifier* 'struct' name typeArgs? baseTypes? block ';'?
    ;

classDecleration
    : modifier* 'class' name typeArgs? baseTypes? block ';'?
    ;

baseTypes
    : ':' type (',' type)*
    ;

name
    : NAME
    ;

type
    : NAME ('.' NAME)* typeArgs? '?'? ('[' ','* ']')*
    ;

typeArgs
    : '<' type (',' type)* '>'
    ;

initializer
    : (typeArgs | parens | brackets | block | ~(',' | ';' | '(' | ')' | '[' | ']' | '{' | '}'))+
    ;

parens
    : '(' args ')'
    ;

brackets
    : '[' (brackets | ~('[' | ']'))* ']'
    ;

block
    : '{' (block | ~('{' | '}'))* '}'
    ;

modifier
    : 'public' | 'private' | 'protected' | 'internal' | 'static' | 'readonly' | 'const'
    | 'virtual' | 'override' | 'abstract' | 'sealed' | 'extern' | 'unsafe' | 'volatile'
    | 'new' | 'partial'
    ;

NAME
    : '@'? [a-zA-Z_] [a-zA-Z_0-9]*
    ;

STRING
    : ('@' | '$@' | '@$') '"' (~'"' | '""')* '"'
    | '$'? '"' ('\\' . | ~["\\\r\n])* '"'
    ;

CHAR
    : '\'' ('\\' . | ~['\\\r\n])* '\''
    ;

LINE_COMMENT
    : '//' ~[\r\n]* -> skip
    ;

BLOCK_COMMENT
    : '/*' .*? '*/' -> skip
    ;

WS
    : [ \t\r\n\f]+ -> skip
    ;

OTHER
    : .
    ;
