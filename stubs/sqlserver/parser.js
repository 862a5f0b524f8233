'use strict';
// Part of the SQL Server stand-in: turns T-SQL tokens into statements. Queries and expressions stay
// token lists (the engine hands them to alasql); control flow, declarations and definitions become
// nodes the engine runs.
const { tokenize } = require('./lexer');
const { SqlError, makeType } = require('./types');

// Words that begin a statement; at the top level of an expression they end it.
const STATEMENT_WORDS = new Set(['SELECT', 'INSERT', 'UPDATE', 'DELETE', 'DECLARE', 'SET', 'IF', 'ELSE', 'WHILE', 'BEGIN', 'END',
  'RETURN', 'EXEC', 'EXECUTE', 'PRINT', 'RAISERROR', 'THROW', 'BREAK', 'CONTINUE', 'TRUNCATE', 'CREATE', 'DROP', 'ALTER',
  'COMMIT', 'ROLLBACK', 'GO', 'USE', 'MERGE', 'SAVE']);
const SET_OPERATORS = new Set(['UNION', 'ALL', 'EXCEPT', 'INTERSECT']);

let parseIds = 0;

const isWord = (t, ...words) => !!t && t.k === 'word' && (words.length === 0 || words.includes(t.u));
const isOp = (t, ...ops) => !!t && t.k === 'op' && ops.includes(t.v);

class Parser {
  constructor(tokens, scope) {
    this.tokens = tokens;
    this.pos = 0;
    // Table variables declared so far in this procedure, function or batch, by upper-case name.
    this.scope = scope || { id: ++parseIds, tableVars: new Map() };
  }

  peek(o = 0) { return this.tokens[this.pos + o]; }
  next() { return this.tokens[this.pos++]; }
  atEnd() { return this.pos >= this.tokens.length; }

  fail(t) {
    t = t || this.peek();
    return new SqlError(t ? `Incorrect syntax near '${t.v}'.` : 'Incorrect syntax near the end of the batch.', 102, 15);
  }

  expectWord(...words) {
    const t = this.next();
    if (!isWord(t, ...words)) throw this.fail(t);
    return t;
  }

  expectOp(op) {
    const t = this.next();
    if (!isOp(t, op)) throw this.fail(t);
    return t;
  }

  acceptWord(...words) { if (isWord(this.peek(), ...words)) return this.next(); return null; }
  acceptOp(op) { if (isOp(this.peek(), op)) return this.next(); return null; }

  // An object name: name, [name], dbo.name, #temp; returns the upper-case name without schema.
  parseName() {
    let t = this.next();
    if (!t || !['word', 'ident', 'temp'].includes(t.k)) throw this.fail(t);
    while (isOp(this.peek(), '.')) { this.next(); t = this.next(); if (!t) throw this.fail(); }
    return t.k === 'temp' ? '#' + t.u : t.u;
  }

  // Tokens up to the end of the expression: a statement word, ';' or an unmatched ')' at the top
  // level; with `comma`, also a top-level ','; `stopWords` end it too.
  scanExpr(comma = false, stopWords = null) {
    const start = this.pos;
    let depth = 0, cases = 0;
    while (!this.atEnd()) {
      const t = this.peek();
      if (t.k === 'op') {
        if (t.v === '(') depth++;
        else if (t.v === ')') { if (depth === 0) break; depth--; } else if (depth === 0 && (t.v === ';' || (comma && t.v === ','))) break;
      } else if (t.k === 'word') {
        if (t.u === 'CASE') cases++;
        else if (t.u === 'END' && cases > 0) { cases--; this.pos++; continue; }
        if (depth === 0 && cases === 0) {
          if (stopWords && stopWords.has(t.u)) break;
          if (STATEMENT_WORDS.has(t.u)) {
            const prev = this.tokens[this.pos - 1];
            if (!(t.u === 'SELECT' && this.pos > start && prev && (isWord(prev, ...SET_OPERATORS) || isOp(prev, '(')))) break;
          }
        }
      }
      this.pos++;
    }
    return this.tokens.slice(start, this.pos);
  }

  parseType(context) {
    const name = this.next();
    if (!name || !['word', 'ident'].includes(name.k)) throw this.fail(name);
    let args = null;
    if (isOp(this.peek(), '(')) {
      this.next();
      args = [];
      while (!isOp(this.peek(), ')')) {
        const a = this.next();
        if (!a) throw this.fail();
        if (a.k !== 'op') args.push(a.k === 'num' ? a.v : a.u);
      }
      this.next();
    }
    if (name.u === 'DOUBLE') this.acceptWord('PRECISION');
    return makeType(name.u === 'DOUBLE' ? 'FLOAT' : name.u, args, context);
  }

  parseBatch() {
    const stmts = this.parseStatements(() => false);
    if (!this.atEnd()) throw this.fail();
    stmts.scope = this.scope;
    return stmts;
  }

  parseStatements(stop) {
    const list = [];
    for (;;) {
      while (this.acceptOp(';'));
      if (this.atEnd() || stop(this.peek())) return list;
      list.push(this.parseStatement());
    }
  }

  parseStatement() {
    const t = this.peek();
    if (isOp(t, '(') && isWord(this.peek(1), 'SELECT')) return { k: 'select', tokens: this.scanExpr() };
    if (t.k !== 'word') throw this.fail(t);
    switch (t.u) {
      case 'BEGIN': {
        this.next();
        if (this.acceptWord('TRAN', 'TRANSACTION')) { this.acceptName(); return { k: 'noop' }; }
        if (this.acceptWord('TRY')) {
          const body = this.parseStatements(x => isWord(x, 'END'));
          this.expectWord('END'); this.expectWord('TRY');
          this.expectWord('BEGIN'); this.expectWord('CATCH');
          const handler = this.parseStatements(x => isWord(x, 'END'));
          this.expectWord('END'); this.expectWord('CATCH');
          return { k: 'try', body, handler };
        }
        const body = this.parseStatements(x => isWord(x, 'END'));
        this.expectWord('END');
        return { k: 'block', body };
      }
      case 'COMMIT': case 'ROLLBACK': case 'SAVE':
        this.next();
        if (this.acceptWord('TRAN', 'TRANSACTION', 'WORK')) this.acceptName();
        return { k: 'noop' };
      case 'GO': this.next(); return { k: 'noop' };
      case 'USE': this.next(); this.parseName(); return { k: 'noop' };
      case 'IF': {
        this.next();
        const cond = this.scanExpr();
        const then = this.parseStatement();
        while (isOp(this.peek(), ';') && isWord(this.peek(1), 'ELSE')) this.next();
        const otherwise = this.acceptWord('ELSE') ? this.parseStatement() : null;
        return { k: 'if', cond, then, otherwise };
      }
      case 'WHILE': {
        this.next();
        const cond = this.scanExpr();
        return { k: 'while', cond, body: this.parseStatement() };
      }
      case 'BREAK': this.next(); return { k: 'break' };
      case 'CONTINUE': this.next(); return { k: 'continue' };
      case 'RETURN': {
        this.next();
        const n = this.peek();
        const bare = !n || isOp(n, ';') || (n.k === 'word' && (STATEMENT_WORDS.has(n.u) || n.u === 'END'));
        return { k: 'return', expr: bare ? null : this.scanExpr() };
      }
      case 'DECLARE': return this.parseDeclare();
      case 'SET': return this.parseSet();
      case 'SELECT': case 'WITH': return this.parseSelect();
      case 'INSERT': return this.parseInsert();
      case 'UPDATE': {
        const start = this.pos;
        this.next();
        this.scanExpr(false, new Set(['SET']));
        this.expectWord('SET');
        this.scanExpr();
        return { k: 'dml', verb: 'UPDATE', tokens: this.tokens.slice(start, this.pos) };
      }
      case 'DELETE': {
        const start = this.pos;
        this.next();
        this.scanExpr();
        return { k: 'dml', verb: 'DELETE', tokens: this.tokens.slice(start, this.pos) };
      }
      case 'TRUNCATE': this.next(); this.expectWord('TABLE'); return { k: 'truncate', table: this.parseName() };
      case 'EXEC': case 'EXECUTE': return this.parseExec();
      case 'PRINT': this.next(); this.scanExpr(); return { k: 'noop' };
      case 'RAISERROR': {
        this.next();
        this.expectOp('(');
        const args = this.parseArgs();
        if (this.acceptWord('WITH')) this.scanExpr();
        return { k: 'raiserror', args };
      }
      case 'THROW': {
        this.next();
        const args = [];
        if (!isOp(this.peek(), ';') && !this.atEnd() && !isWord(this.peek(), 'END')) {
          for (let i = 0; i < 3; i++) { args.push(this.scanExpr(true)); if (i < 2) this.expectOp(','); }
        }
        return { k: 'throw', args };
      }
      case 'CREATE': case 'ALTER': return this.parseCreate();
      case 'DROP': return this.parseDrop();
      default: throw this.fail(t);
    }
  }

  acceptName() {
    const t = this.peek();
    if (t && (t.k === 'ident' || (t.k === 'word' && !STATEMENT_WORDS.has(t.u))) && !isWord(t, 'END', 'ELSE')) this.next();
  }

  // Comma-separated expressions up to the closing ')', which is consumed.
  parseArgs() {
    const args = [];
    if (this.acceptOp(')')) return args;
    for (;;) {
      args.push(this.scanExpr(true));
      if (this.acceptOp(')')) return args;
      this.expectOp(',');
    }
  }

  // A variable or parameter name is declared once in a batch, procedure or function.
  declareName(v) {
    const names = this.scope.names || (this.scope.names = new Set());
    if (names.has(v.u)) throw new SqlError(`The variable name '@${v.v}' has already been declared. Variable names must be unique within a query batch or stored procedure.`, 134, 15);
    names.add(v.u);
  }

  parseDeclare() {
    this.next();
    const vars = [];
    for (;;) {
      const v = this.next();
      if (!v || v.k !== 'var') throw this.fail(v);
      this.declareName(v);
      this.acceptWord('AS');
      if (isWord(this.peek(), 'TABLE')) {
        this.next();
        const table = `TV_${this.scope.id}_${v.u}`;
        this.scope.tableVars.set(v.u, table);
        vars.push({ name: v.u, table, columns: this.parseColumns() });
      } else {
        const type = this.parseType('declare');
        const init = this.acceptOp('=') ? this.scanExpr(true) : null;
        vars.push({ name: v.u, type, init });
      }
      if (!this.acceptOp(',')) break;
    }
    return { k: 'declare', vars, scope: this.scope };
  }

  parseSet() {
    this.next();
    const v = this.peek();
    if (v && v.k === 'var') {
      this.next();
      const op = this.next();
      if (!isOp(op, '=', '+=', '-=', '*=', '/=')) throw this.fail(op);
      return { k: 'set', name: v.u, op: op.v, expr: this.scanExpr(), scope: this.scope };
    }
    this.scanExpr();
    return { k: 'noop' };
  }

  parseSelect() {
    const start = this.pos;
    if (isWord(this.peek(), 'WITH')) this.scanExpr(false, new Set(['SELECT']));
    this.expectWord('SELECT');
    let p = this.pos;
    while (isWord(this.tokens[p], 'DISTINCT', 'ALL')) p++;
    if (isWord(this.tokens[p], 'TOP')) {
      // TOP n, TOP (expr), PERCENT, WITH TIES come before the first item, as in SELECT TOP 1 @v = x.
      p++;
      if (isOp(this.tokens[p], '(')) for (let depth = 0; this.tokens[p]; p++) {
        if (isOp(this.tokens[p], '(')) depth++;
        else if (isOp(this.tokens[p], ')') && --depth === 0) break;
      }
      p++;
      if (isWord(this.tokens[p], 'PERCENT')) p++;
      if (isWord(this.tokens[p], 'WITH') && isWord(this.tokens[p + 1], 'TIES')) p += 2;
    }
    const assign = this.tokens[p] && this.tokens[p].k === 'var' && isOp(this.tokens[p + 1], '=', '+=');
    this.scanExpr();
    return { k: 'select', tokens: this.tokens.slice(start, this.pos), assign, scope: this.scope };
  }

  parseInsert() {
    const start = this.pos;
    this.next();
    this.acceptWord('INTO');
    const targetToken = this.peek();
    const table = targetToken && targetToken.k === 'var' ? (this.next(), this.scope.tableVars.get(targetToken.u)) : this.parseName();
    if (!table) throw this.fail(targetToken);
    let columns = null;
    if (isOp(this.peek(), '(')) {
      this.next();
      columns = [];
      while (!this.acceptOp(')')) {
        const c = this.next();
        if (!c) throw this.fail();
        if (c.k !== 'op') columns.push(c.u);
      }
    }
    if (isWord(this.peek(), 'EXEC', 'EXECUTE')) return { k: 'insert_exec', table, columns, exec: this.parseExec() };
    if (isWord(this.peek(), 'DEFAULT')) { this.next(); this.expectWord('VALUES'); return { k: 'dml', verb: 'INSERT', table, tokens: this.tokens.slice(start, this.pos), defaultValues: true }; }
    if (isWord(this.peek(), 'VALUES')) {
      this.next();
      for (;;) {
        this.expectOp('(');
        this.parseArgs();
        if (!this.acceptOp(',')) break;
      }
    } else if (isWord(this.peek(), 'SELECT', 'WITH') || isOp(this.peek(), '(')) {
      const select = this.parseSelect();
      return { k: 'insert_select', table, columns, select };
    } else throw this.fail();
    return { k: 'dml', verb: 'INSERT', table, tokens: this.tokens.slice(start, this.pos) };
  }

  parseExec() {
    this.next();
    if (isOp(this.peek(), '(')) {
      this.next();
      const expr = this.scanExpr();
      this.expectOp(')');
      return { k: 'exec_sql', expr, args: [] };
    }
    let resultVar = null;
    if (this.peek() && this.peek().k === 'var' && isOp(this.peek(1), '=')) { resultVar = this.next().u; this.next(); }
    const nameToken = this.peek();
    const name = nameToken && nameToken.k === 'var' ? (this.next(), { var: nameToken.u }) : this.parseName();
    const args = [];
    const n = this.peek();
    const bare = !n || isOp(n, ';') || (n.k === 'word' && (STATEMENT_WORDS.has(n.u) || n.u === 'END'));
    if (!bare) {
      for (;;) {
        let argName = null;
        if (this.peek() && this.peek().k === 'var' && isOp(this.peek(1), '=')) { argName = this.next().u; this.next(); }
        const expr = this.scanExpr(true, new Set(['OUTPUT', 'OUT']));
        const output = !!this.acceptWord('OUTPUT', 'OUT');
        args.push({ name: argName, expr, output });
        if (!this.acceptOp(',')) break;
      }
    }
    if (name === 'SP_EXECUTESQL') return { k: 'exec_sql', expr: args[0].expr, args: args.slice(1), scope: this.scope };
    return { k: 'exec', name, resultVar, args, scope: this.scope };
  }

  // Column definitions of CREATE TABLE or a table variable, from '(' to ')'.
  parseColumns() {
    this.expectOp('(');
    const columns = [];
    for (;;) {
      if (isWord(this.peek(), 'CONSTRAINT', 'PRIMARY', 'UNIQUE', 'FOREIGN', 'CHECK', 'INDEX')) {
        this.scanExpr(true);
      } else {
        const nameToken = this.next();
        if (!nameToken || !['word', 'ident'].includes(nameToken.k)) throw this.fail(nameToken);
        const col = { name: nameToken.u, type: this.parseType('column'), identity: null, nullable: true, defaultExpr: null };
        for (;;) {
          const t = this.peek();
          if (!t || isOp(t, ',') || isOp(t, ')')) break;
          this.next();
          if (isWord(t, 'IDENTITY')) {
            col.identity = [1, 1];
            if (this.acceptOp('(')) { const a = this.parseArgs(); col.identity = a.map(x => Number(x.map(y => y.text || y.v).join(''))); }
          } else if (isWord(t, 'NOT')) { this.expectWord('NULL'); col.nullable = false; } else if (isWord(t, 'DEFAULT')) {
            col.defaultExpr = this.scanExpr(true, new Set(['NOT', 'NULL', 'PRIMARY', 'UNIQUE', 'CONSTRAINT', 'CHECK', 'REFERENCES', 'IDENTITY']));
          } else if (isOp(t, '(')) {
            this.parseArgs();
          }
        }
        columns.push(col);
      }
      if (this.acceptOp(')')) return columns;
      this.expectOp(',');
    }
  }

  parseParams(endWords) {
    const params = [];
    const paren = this.acceptOp('(');
    while (this.peek() && this.peek().k === 'var') {
      this.declareName(this.peek());
      const name = this.next().u;
      this.acceptWord('AS');
      const type = this.parseType('declare');
      let defaultExpr = null, output = false;
      if (this.acceptOp('=')) defaultExpr = this.scanExpr(true, new Set(['OUTPUT', 'OUT', 'READONLY', ...endWords]));
      if (this.acceptWord('OUTPUT', 'OUT')) output = true;
      this.acceptWord('READONLY');
      params.push({ name, type, defaultExpr, output });
      if (!this.acceptOp(',')) break;
    }
    if (paren) this.expectOp(')');
    return params;
  }

  parseCreate() {
    this.next();
    const kind = this.expectWord('TABLE', 'PROC', 'PROCEDURE', 'FUNCTION', 'INDEX', 'UNIQUE', 'NONCLUSTERED', 'CLUSTERED', 'VIEW', 'TRIGGER').u;
    if (kind === 'TABLE') {
      const name = this.parseName();
      return { k: 'create_table', name, columns: this.parseColumns() };
    }
    if (kind === 'PROC' || kind === 'PROCEDURE') {
      const name = this.parseName();
      const scope = { id: ++parseIds, tableVars: new Map() };
      const sub = new Parser(this.tokens, scope);
      sub.pos = this.pos;
      const params = sub.parseParams(['WITH', 'AS']);
      if (sub.acceptWord('WITH')) sub.scanExpr(false, new Set(['AS']));
      sub.expectWord('AS');
      const body = sub.parseStatements(() => false);
      body.scope = scope;
      this.pos = sub.pos;
      return { k: 'create_proc', name, params, body };
    }
    if (kind === 'FUNCTION') {
      const name = this.parseName();
      const scope = { id: ++parseIds, tableVars: new Map() };
      const sub = new Parser(this.tokens, scope);
      sub.pos = this.pos;
      const params = sub.parseParams(['RETURNS']);
      sub.expectWord('RETURNS');
      const fn = { k: 'create_function', name, params };
      if (sub.peek() && sub.peek().k === 'var') {
        const v = sub.next().u;
        sub.expectWord('TABLE');
        fn.kind = 'multi';
        fn.returnTable = `TV_${scope.id}_${v}`;
        scope.tableVars.set(v, fn.returnTable);
        fn.columns = sub.parseColumns();
      } else if (sub.acceptWord('TABLE')) {
        fn.kind = 'inline';
      } else {
        fn.kind = 'scalar';
        fn.returns = sub.parseType('declare');
      }
      if (sub.acceptWord('WITH')) sub.scanExpr(false, new Set(['AS', 'BEGIN', 'RETURN']));
      sub.acceptWord('AS');
      if (fn.kind === 'inline') {
        sub.expectWord('RETURN');
        const paren = sub.acceptOp('(');
        fn.select = sub.parseSelect();
        if (paren) sub.expectOp(')');
      } else {
        fn.body = sub.parseStatements(() => false);
      }
      fn.scope = scope;
      this.pos = sub.pos;
      return fn;
    }
    // Indexes, views and triggers are not kept.
    while (!this.atEnd()) this.next();
    return { k: 'noop' };
  }

  parseDrop() {
    this.next();
    const kind = this.expectWord('TABLE', 'PROC', 'PROCEDURE', 'FUNCTION', 'INDEX', 'VIEW', 'TRIGGER').u;
    if (this.acceptWord('IF')) this.expectWord('EXISTS');
    const names = [this.parseName()];
    while (this.acceptOp(',')) names.push(this.parseName());
    return { k: 'drop', kind, names };
  }
}

function parse(sql, scope) {
  return new Parser(tokenize(sql), scope).parseBatch();
}

module.exports = { parse, Parser, isWord, isOp };
