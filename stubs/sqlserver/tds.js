'use strict';
// Part of the SQL Server stand-in: the TDS 7.4 protocol as System.Data.SqlClient speaks it.
// PRELOGIN (no encryption), LOGIN7, SQL batches, RPC calls (procedures by name, sp_executesql),
// result sets, OUTPUT parameters, return status, errors and attention.
const T = require('./types');

const PACKET = { SQL_BATCH: 1, RPC: 3, REPLY: 4, ATTENTION: 6, TRANSACTION: 14, LOGIN7: 16, PRELOGIN: 18 };
const DONE = { MORE: 0x1, ERROR: 0x2, COUNT: 0x10, ATTN: 0x20 };
const PROC_IDS = { 10: 'sp_executesql' };
const DAY = 86400000, BASE = Date.UTC(1900, 0, 1);
const COLLATION = Buffer.from([0x09, 0x04, 0xd0, 0x00, 0x34]); // SQL_Latin1_General_CP1_CI_AS

class Writer {
  constructor() { this.chunks = []; }
  buf(b) { this.chunks.push(b); return this; }
  u8(v) { const b = Buffer.alloc(1); b.writeUInt8(v); return this.buf(b); }
  u16(v) { const b = Buffer.alloc(2); b.writeUInt16LE(v); return this.buf(b); }
  i32(v) { const b = Buffer.alloc(4); b.writeInt32LE(v); return this.buf(b); }
  u32(v) { const b = Buffer.alloc(4); b.writeUInt32LE(v); return this.buf(b); }
  u64(v) { const b = Buffer.alloc(8); b.writeBigUInt64LE(BigInt(v)); return this.buf(b); }
  bvarchar(s) { s = String(s).slice(0, 255); return this.u8(s.length).buf(Buffer.from(s, 'ucs2')); }
  usvarchar(s) { s = String(s).slice(0, 32767); return this.u16(s.length).buf(Buffer.from(s, 'ucs2')); }
  toBuffer() { return Buffer.concat(this.chunks); }
}

class Reader {
  constructor(buf) { this.b = buf; this.p = 0; }
  u8() { return this.b.readUInt8(this.p++); }
  u16() { const v = this.b.readUInt16LE(this.p); this.p += 2; return v; }
  u32() { const v = this.b.readUInt32LE(this.p); this.p += 4; return v; }
  i32() { const v = this.b.readInt32LE(this.p); this.p += 4; return v; }
  bytes(n) { const v = this.b.subarray(this.p, this.p + n); this.p += n; return v; }
  ucs2(chars) { return this.bytes(chars * 2).toString('ucs2'); }
  atEnd() { return this.p >= this.b.length; }
}

// ---- values the client sends ----

function readTypeInfo(r) {
  const id = r.u8();
  const info = { id };
  switch (id) {
    case 0x30: case 0x32: info.fixed = 1; break;
    case 0x34: info.fixed = 2; break;
    case 0x38: case 0x3a: case 0x3b: case 0x7a: info.fixed = 4; break;
    case 0x7f: case 0x3c: case 0x3d: case 0x3e: info.fixed = 8; break;
    case 0x26: case 0x68: case 0x6d: case 0x6e: case 0x6f: case 0x24: info.len = r.u8(); break;
    case 0x6a: case 0x6c: info.len = r.u8(); info.prec = r.u8(); info.scale = r.u8(); break;
    case 0x28: break;
    case 0x29: case 0x2a: case 0x2b: info.scale = r.u8(); break;
    case 0xe7: case 0xa7: case 0xef: case 0xaf: info.len = r.u16(); info.collation = r.bytes(5); break;
    case 0xa5: case 0xad: info.len = r.u16(); break;
    case 0x63: case 0x23: info.len = r.u32(); info.collation = r.bytes(5); break;
    default: throw new Error('unsupported parameter type 0x' + id.toString(16));
  }
  return info;
}

function readIntLE(b, signed) {
  switch (b.length) {
    case 1: return b.readUInt8(0);
    case 2: return b.readInt16LE(0);
    case 4: return signed === false ? b.readUInt32LE(0) : b.readInt32LE(0);
    case 8: return Number(b.readBigInt64LE(0));
  }
  throw new Error('integer size ' + b.length);
}

function readValue(r, info) {
  const id = info.id;
  let data;
  if (info.fixed) data = r.bytes(info.fixed);
  else if ([0xe7, 0xa7, 0xef, 0xaf, 0xa5, 0xad].includes(id)) {
    if (info.len === 0xffff) {
      const total = r.bytes(8);
      if (total.readBigUInt64LE(0) === 0xffffffffffffffffn) return null;
      const parts = [];
      for (let n = r.u32(); n > 0; n = r.u32()) parts.push(r.bytes(n));
      data = Buffer.concat(parts);
    } else {
      const n = r.u16();
      if (n === 0xffff) return null;
      data = r.bytes(n);
    }
    if (id === 0xe7 || id === 0xef) return data.toString('ucs2');
    if (id === 0xa7 || id === 0xaf) return data.toString('latin1');
    return data.toString('hex');
  } else if (id === 0x63 || id === 0x23) {
    const n = r.u8();
    if (n === 0) return null;
    r.bytes(n); r.bytes(8);
    data = r.bytes(r.u32());
    return id === 0x63 ? data.toString('ucs2') : data.toString('latin1');
  } else {
    const n = r.u8();
    if (n === 0) return null;
    data = r.bytes(n);
  }
  switch (id) {
    case 0x30: case 0x34: case 0x38: case 0x7f: case 0x26: return readIntLE(data);
    case 0x32: case 0x68: return data[0] ? 1 : 0;
    case 0x3b: case 0x3e: case 0x6d: return data.length === 4 ? data.readFloatLE(0) : data.readDoubleLE(0);
    case 0x3c: case 0x7a: case 0x6e:
      return data.length === 4 ? data.readInt32LE(0) / 10000 : (data.readInt32LE(0) * 4294967296 + data.readUInt32LE(4)) / 10000;
    case 0x3a: case 0x3d: case 0x6f:
      if (data.length === 4) return new Date(BASE + data.readUInt16LE(0) * DAY + data.readUInt16LE(2) * 60000);
      return new Date(BASE + data.readInt32LE(0) * DAY + Math.round(data.readUInt32LE(4) / 0.3));
    case 0x6a: case 0x6c: {
      let magnitude = 0n;
      for (let i = data.length - 1; i >= 1; i--) magnitude = (magnitude << 8n) | BigInt(data[i]);
      const v = Number(magnitude) / Math.pow(10, info.scale);
      return data[0] === 1 ? v : -v;
    }
    case 0x28: return new Date(Date.UTC(1, 0, 1) + (data[0] | (data[1] << 8) | (data[2] << 16)) * DAY);
    case 0x2a: {
      const days = data.readUIntLE(data.length - 3, 3);
      const units = data.readUIntLE(0, data.length - 3);
      return new Date(Date.UTC(1, 0, 1) + days * DAY + units / Math.pow(10, info.scale) * 1000);
    }
    case 0x24: return data.toString('hex');
  }
  throw new Error('unsupported parameter type 0x' + id.toString(16));
}

// The SQL Server type of a parameter as the client declared it.
function declaredType(info) {
  switch (info.id) {
    case 0x30: return { name: 'TINYINT' };
    case 0x34: return { name: 'SMALLINT' };
    case 0x38: return { name: 'INT' };
    case 0x7f: return { name: 'BIGINT' };
    case 0x26: return { name: { 1: 'TINYINT', 2: 'SMALLINT', 4: 'INT', 8: 'BIGINT' }[info.len] };
    case 0x32: case 0x68: return { name: 'BIT' };
    case 0x6a: case 0x6c: return { name: 'DECIMAL', prec: info.prec, scale: info.scale };
    case 0x3c: case 0x7a: case 0x6e: return { name: 'MONEY', prec: 19, scale: 4 };
    case 0x3b: case 0x3e: case 0x6d: return { name: 'FLOAT' };
    case 0x3a: case 0x3d: case 0x6f: case 0x28: case 0x2a: return { name: 'DATETIME' };
    default: return { name: 'NVARCHAR', len: 4000 };
  }
}

function parseRpc(payload) {
  const r = new Reader(payload);
  r.p = r.u32();
  const nameLength = r.u16();
  const name = nameLength === 0xffff ? PROC_IDS[r.u16()] || 'unknown' : r.ucs2(nameLength);
  r.u16();
  const args = [];
  while (!r.atEnd()) {
    const b = r.b[r.p];
    if (b === 0x80 || b === 0xff) break;
    const paramName = r.ucs2(r.u8());
    const status = r.u8();
    const info = readTypeInfo(r);
    const value = readValue(r, info);
    args.push({ name: paramName || null, output: !!(status & 0x01), value: status & 0x02 ? undefined : value, type: declaredType(info) });
  }
  return { name, args };
}

// ---- values the server sends ----

function wireType(type, values) {
  switch (T.category(type)) {
    case 'int': return { id: 0x26, len: { TINYINT: 1, SMALLINT: 2, INT: 4, BIGINT: 8 }[type.name] || 4 };
    case 'bit': return { id: 0x68, len: 1 };
    case 'decimal': return { id: 0x6a, len: 17, prec: 38, scale: Math.min(type.scale || 0, 38) };
    case 'float': return { id: 0x6d, len: 8 };
    case 'date': return { id: 0x6f, len: 8 };
    default: {
      const long = values.some(v => typeof v === 'string' && v.length > 4000);
      return { id: 0xe7, len: long ? 0xffff : 8000 };
    }
  }
}

function writeTypeInfo(w, wt) {
  w.u8(wt.id);
  if (wt.id === 0xe7) w.u16(wt.len).buf(COLLATION);
  else if (wt.id === 0x6a) w.u8(wt.len).u8(wt.prec).u8(wt.scale);
  else w.u8(wt.len);
}

function writeValue(w, wt, v) {
  if (v === null || v === undefined) {
    if (wt.id === 0xe7) { if (wt.len === 0xffff) w.buf(Buffer.alloc(8, 0xff)); else w.u16(0xffff); } else w.u8(0);
    return;
  }
  switch (wt.id) {
    case 0x26: {
      w.u8(wt.len);
      const b = Buffer.alloc(wt.len);
      if (wt.len === 1) b.writeUInt8(v & 0xff); else if (wt.len === 2) b.writeInt16LE(v); else if (wt.len === 4) b.writeInt32LE(v); else b.writeBigInt64LE(BigInt(Math.trunc(v)));
      w.buf(b);
      break;
    }
    case 0x68: w.u8(1).u8(v ? 1 : 0); break;
    case 0x6d: { const b = Buffer.alloc(8); b.writeDoubleLE(v); w.u8(8).buf(b); break; }
    case 0x6f: {
      const ms = v.getTime() - BASE;
      const days = Math.floor(ms / DAY);
      let ticks = Math.round((ms - days * DAY) * 0.3);
      w.u8(8).i32(days).u32(Math.min(ticks, 25919999));
      break;
    }
    case 0x6a: {
      const text = Math.abs(v).toFixed(wt.scale).replace('.', '');
      let magnitude = BigInt(text);
      const b = Buffer.alloc(16);
      for (let i = 0; i < 16; i++) { b[i] = Number(magnitude & 0xffn); magnitude >>= 8n; }
      w.u8(17).u8(v < 0 ? 0 : 1).buf(b);
      break;
    }
    default: {
      const data = Buffer.from(String(v), 'ucs2');
      if (wt.len === 0xffff) {
        w.u64(data.length);
        if (data.length) w.u32(data.length).buf(data);
        w.u32(0);
      } else w.u16(data.length).buf(data);
    }
  }
}

function writeRows(w, result) {
  const wire = result.columns.map((c, i) => wireType(c.type, result.rows.map(r => r[i])));
  w.u8(0x81).u16(result.columns.length);
  result.columns.forEach((c, i) => {
    w.u32(0).u16(0x0001 | 0x0008);
    writeTypeInfo(w, wire[i]);
    w.bvarchar(String(c.name).slice(0, 128));
  });
  for (const row of result.rows) {
    w.u8(0xd1);
    row.forEach((v, i) => writeValue(w, wire[i], v));
  }
}

function writeDone(w, token, status, count, curcmd = 0xc1) {
  w.u8(token).u16(status).u16(curcmd).u64(count);
}

function writeError(w, e, procName) {
  const body = new Writer().i32(e.number || 50000).u8(e.state || 1).u8(e.cls || 16).usvarchar(e.message)
    .bvarchar('STAND-IN').bvarchar(procName || '').i32(1).toBuffer();
  w.u8(0xaa).u16(body.length).buf(body);
}

function envChange(w, type, newValue, oldValue) {
  const body = new Writer().u8(type);
  if (Buffer.isBuffer(newValue)) body.u8(newValue.length).buf(newValue).u8(0);
  else body.bvarchar(newValue).bvarchar(oldValue);
  const b = body.toBuffer();
  w.u8(0xe3).u16(b.length).buf(b);
}

// ---- a client connection ----

class Connection {
  constructor(socket, engine, log) {
    this.socket = socket;
    this.engine = engine;
    this.log = log;
    this.session = engine.newSession();
    this.packetSize = 4096;
    this.pending = Buffer.alloc(0);
    this.message = [];
    socket.on('data', d => this.onData(d));
    socket.on('error', () => {});
  }

  onData(data) {
    this.pending = Buffer.concat([this.pending, data]);
    while (this.pending.length >= 8) {
      const length = this.pending.readUInt16BE(2);
      if (this.pending.length < length) return;
      const type = this.pending[0], status = this.pending[1];
      this.message.push(this.pending.subarray(8, length));
      this.pending = this.pending.subarray(length);
      if (type === PACKET.ATTENTION) { this.message = []; this.reply(w => writeDone(w, 0xfd, DONE.ATTN, 0)); continue; }
      if (status & 0x01) {
        const payload = Buffer.concat(this.message);
        this.message = [];
        try { this.handle(type, payload); } catch (e) {
          if (this.log) this.log(e.stack);
          this.reply(w => { writeError(w, e instanceof T.SqlError ? e : new T.SqlError(String(e.message))); writeDone(w, 0xfd, DONE.ERROR, 0); });
        }
      }
    }
  }

  reply(build) {
    const w = new Writer();
    build(w);
    const payload = w.toBuffer();
    const size = this.packetSize - 8;
    let id = 1;
    for (let off = 0; off < payload.length || off === 0; off += size) {
      const part = payload.subarray(off, off + size);
      const header = Buffer.alloc(8);
      header[0] = PACKET.REPLY;
      header[1] = off + size >= payload.length ? 1 : 0;
      header.writeUInt16BE(part.length + 8, 2);
      header.writeUInt16BE(52, 4);
      header[6] = id++ & 0xff;
      this.socket.write(Buffer.concat([header, part]));
      if (payload.length === 0) break;
    }
  }

  handle(type, payload) {
    switch (type) {
      case PACKET.PRELOGIN: return this.prelogin();
      case PACKET.LOGIN7: return this.login(payload);
      case PACKET.SQL_BATCH: {
        const r = new Reader(payload);
        const text = payload.subarray(r.u32()).toString('ucs2');
        if (this.log) this.log('batch: ' + text.slice(0, 200));
        return this.respond(() => ({ events: this.engine.runBatch(text, this.session).events }), false);
      }
      case PACKET.RPC: {
        const call = parseRpc(payload);
        if (this.log) this.log('rpc: ' + call.name + ' ' + call.args.map(a => `${a.name}=${JSON.stringify(a.value)}`).join(', '));
        return this.respond(() => this.engine.callProc(call.name, call.args, this.session), true, call);
      }
      case PACKET.TRANSACTION: return this.reply(w => writeDone(w, 0xfd, 0, 0));
      default: throw new Error('unsupported packet type ' + type);
    }
  }

  prelogin() {
    const options = [[0, Buffer.from([15, 0, 7, 0xd0, 0, 0])], [1, Buffer.from([2])], [2, Buffer.from([0])], [3, Buffer.alloc(4)], [4, Buffer.from([0])]];
    const w = new Writer();
    let offset = options.length * 5 + 1;
    for (const [token, data] of options) {
      const h = Buffer.alloc(5);
      h[0] = token; h.writeUInt16BE(offset, 1); h.writeUInt16BE(data.length, 3);
      w.buf(h); offset += data.length;
    }
    w.u8(0xff);
    for (const [, data] of options) w.buf(data);
    const payload = w.toBuffer();
    this.reply(x => x.buf(payload));
  }

  login(payload) {
    const r = new Reader(payload);
    r.p = 8;
    this.packetSize = Math.min(Math.max(r.u32(), 512), 32767);
    const field = offset => { const p = payload.readUInt16LE(offset), n = payload.readUInt16LE(offset + 2); return payload.subarray(p, p + n * 2).toString('ucs2'); };
    const database = field(68) || 'master';
    this.reply(w => {
      envChange(w, 1, database, 'master');
      envChange(w, 7, COLLATION);
      envChange(w, 4, String(this.packetSize), String(this.packetSize));
      const ack = new Writer().u8(1).buf(Buffer.from([0x74, 0, 0, 4])).bvarchar('Microsoft SQL Server').buf(Buffer.from([15, 0, 7, 0xd0])).toBuffer();
      w.u8(0xad).u16(ack.length).buf(ack);
      writeDone(w, 0xfd, 0, 0, 0);
    });
  }

  respond(execute, rpc, call) {
    const inner = rpc ? 0xff : 0xfd;
    let result, error = null;
    try { result = execute(); } catch (e) {
      if (!(e instanceof T.SqlError)) { if (this.log) this.log(e.stack); e = new T.SqlError(String(e.message)); }
      error = e;
    }
    this.reply(w => {
      if (error) {
        if (this.log) this.log('error: ' + error.message);
        writeError(w, error, rpc ? call.name : '');
        writeDone(w, rpc ? 0xfe : 0xfd, DONE.ERROR, 0);
        return;
      }
      for (const e of result.events) {
        if (e.rows) writeRows(w, e.rows);
        else writeDone(w, inner, DONE.MORE | DONE.COUNT, e.count, e.select ? 0xc1 : 0xc3);
      }
      if (rpc) {
        w.u8(0x79).i32(T.toNumber(result.returnValue) || 0);
        result.outputs.forEach((o, i) => {
          const wt = wireType(o.type, [o.value]);
          w.u8(0xac).u16(i).bvarchar(o.name.startsWith('@') ? o.name : '@' + o.name).u8(1).u32(0).u16(0x0001);
          writeTypeInfo(w, wt);
          writeValue(w, wt, T.convert(o.value, o.type));
        });
        writeDone(w, 0xfe, 0, 0);
      } else writeDone(w, 0xfd, 0, 0);
    });
  }
}

module.exports = { Connection };
